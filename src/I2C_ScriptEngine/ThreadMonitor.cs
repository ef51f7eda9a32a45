using System;

namespace I2C_ScriptEngine
{
    /// <summary>
    /// Shared flags that let a long-running command be aborted from another thread.
    /// </summary>
    static class ThreadMonitor
    {
        /// <summary>
        /// Aborting event timeout (milliseconds).
        /// </summary>
        public const int AbortTimeout = 1000;
        
        /// <summary>
        /// Waiting timeout for the event (milliseconds).
        /// </summary>
        /// <remarks>
        /// If no events of activity occurred for this time (e.g. no data has been sent),
        /// the user will have a possibility to abort the task. The reason is that the
        /// long-running task could wait for input data for long time, but at the same
        /// time it is still alive and actively checking whether the data arrives.
        /// That is why we need to check only the total elapsed time of inactivity
        /// while not just stalling without any more checks.
        /// </remarks>
        public const int AliveTimeout = 200;
        
        public static bool IsAborted { get; set; }

        /// <summary>
        /// Last time of activity.
        /// </summary>
        public static DateTime LastAlive { get; set; }
    }
}
