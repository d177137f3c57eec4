/*
 * Yield instruction that ends on the Nth read of keepWaiting; Unity reads it once per frame.
 */
using UnityEngine;

namespace Shared.Scripts
{
    /// <summary>
    /// Yields a specified amount of frames.
    /// </summary>
    public class WaitForFrames : CustomYieldInstruction
    {
        int _frameCount;
        int _targetFrames;

        public WaitForFrames(int frames)
        {
            _targetFrames = frames;
        }
 
        public override bool keepWaiting{
            get
            {
                _frameCount++;
                // With 2, the first read keeps waiting and the second stops.
                return _frameCount != _targetFrames;
            }
        }
    }
}
