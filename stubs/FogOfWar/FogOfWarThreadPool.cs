// Stand-in for the fog-of-war package: the thread pool for drawing, which here runs each action at once on the calling thread.
using System;

namespace Fow
{
    /// <summary>
    /// Runs every action synchronously when it is queued, so all work has always finished and the
    /// fog arrays are never written from two threads.
    /// </summary>
    public class FogOfWarThreadPool
    {
        public int maxThreads = 2;

        private FogOfWarThreadState _state = FogOfWarThreadState.Running;

        public bool hasAllFinished
        {
            get { return true; }
        }

        public void Run(Action action)
        {
            if (_state == FogOfWarThreadState.Running && action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Nothing is left to clean: no thread is ever kept.
        /// </summary>
        public void Clean()
        {
        }

        /// <summary>
        /// Later actions are ignored.
        /// </summary>
        public void StopAllThreads()
        {
            _state = FogOfWarThreadState.Stopped;
        }
    }
}
