/*
 * Yield instructions that hold a coroutine until Trigger sets Triggered; the trigger subclass
 * hands itself out through Wait as a plain WaitSignal.
 */
using UnityEngine;

public class WaitSignal : CustomYieldInstruction
{
    public bool Triggered { get; protected set; }

    public override bool keepWaiting
    {
        get
        {
            return !Triggered;
        }
    }
}

public class WaitSignalTrigger : WaitSignal
{
    public WaitSignal Wait
    {
        get
        {
            return this;
        }
    }

    public void Trigger()
    {
        Triggered = true;
    }
}
