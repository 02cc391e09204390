namespace Framework
{
    /// <summary>
    /// The unit of time that is used to record
    /// </summary>
    public enum TimingUnit
    {
        /// <summary>
        /// Picks a unit for the measured time instead of a fixed one; the named units go from
        /// smallest (Nanoseconds) to largest (Seconds).
        /// </summary>
        Auto = 0,
        /// <summary>
        /// Nanoseconds (1 billionth of a second).
        /// </summary>
        Nanoseconds = 1,
        /// <summary>
        /// Microseconds (1 millionth of a second).
        /// </summary>
        Microseconds = 2,
        /// <summary>
        /// Milliseconds (1 thousandth of a second).
        /// </summary>
        Milliseconds = 3,
        /// <summary>
        /// Seconds (whole second)
        /// </summary>
        Seconds = 4
    }
}
