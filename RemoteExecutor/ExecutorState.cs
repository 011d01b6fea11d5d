namespace RemoteExecutor
{
    /// <summary>
    /// Describes the state of the executor.
    /// </summary>
    internal enum ExecutorState
    {
        /// <summary>
        /// Zero is the default when no state has been set.
        /// </summary>
        Unknown = 0,
        Reading,
        Executing,
        Wrinting,
    }
}
