namespace Framework
{
    /// <summary>
    /// The mode for garbage collection. (Set per set, or per repeat)
    /// </summary>
    public enum GarbageCollectMode
    {
        /// <summary>
        /// No forced collection during a run.
        /// </summary>
        Never = 0,
        PerSet = 1,
        PerRepeat = 2
    }
}
