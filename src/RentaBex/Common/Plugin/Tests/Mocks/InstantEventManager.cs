/*
 * Test double for IEventManager that runs each action at once, on the calling thread, so a test
 * can check its effects as soon as QueueEvent returns.
 */
using System;
using RentaBex.Common.Plugin.Manager.Event;

namespace RentaBex.Common.Plugin.Tests.Mocks
{
    public class InstantEventManager : IEventManager
    {
        public InstantEventManager()
        {
        }

        public void QueueEvent(Action action)
        {
            action();
        }

        public void QueueEvent<T>(Action<T> action, T parameter)
        {
            action(parameter);
        }

        public void QueueEvent<T1, T2>(Action<T1, T2> action, T1 parameter1, T2 parameter2)
        {
            action(parameter1, parameter2);
        }
    }
}
