namespace Framework
{
    /// <summary>
    /// The mode for timing at any step.
    /// </summary>
    public enum TimingMode
    {
        /// <summary>
        /// Picks per set or per repeat based on the repeat count.
        /// </summary>
        AutoByRepeatCount = 0,
        PerSet = 1,
        PerRepeat = 2
    }
}
