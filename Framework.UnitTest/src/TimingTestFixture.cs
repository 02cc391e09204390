using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using NUnit.Framework;

namespace Framework
{
    /// <summary>
    /// Base class for making timing tests.
    /// </summary>
    /// <remarks>
    /// <para>This class can be extended to perform time or sequential dependent tests.  The
    /// methods will be called in order during the timing tests.</para>
    /// </remarks>
    [TestFixture]
    public abstract class TimingTestFixture
    {
        private readonly int defaultTimingCount;
        private readonly int defaultRepeatCount;
        private readonly GarbageCollectMode defaultGarbageCollectMode;
        private readonly TimingMode defaultTimingMode;
        private readonly bool defaultPerformJITPass;
        private readonly bool defaultUseHighPriorityThread;
        private readonly TimingUnit defaultTimingUnit;
        private readonly bool defaultDeferTimingDisplay;
        private readonly int defaultThroughputScale;

        /// <summary>
        /// The number of sets of tests to run.
        /// </summary>
        protected int TimingCount;

        /// <summary>
        /// The number of times to run each process.
        /// </summary>
        /// <remarks>
        /// <para>If <see cref="TimingMode"/> is <see cref="Framework.TimingMode.AutoByRepeatCount"/> then
        /// the timing will be per set when there are more than 100 repeats.</para>
        /// </remarks>
        protected int RepeatCount;

        /// <summary>
        /// How frequently the garbage collection is performed.
        /// </summary>
        protected GarbageCollectMode GarbageCollectMode;

        /// <summary>
        /// How frequently the total time for the methods is displayed.
        /// </summary>
        protected TimingMode TimingMode;

        /// <summary>
        /// Whether to perform a JIT pass on the methods before timing.
        /// </summary>
        protected bool PerformJITPass;

        /// <summary>
        /// Whether to use a higher priority thread for timing.
        /// </summary>
        protected bool UseHighPriorityThread;

        /// <summary>
        /// The time unit to use for displaying values.
        /// </summary>
        protected TimingUnit TimingUnit;

        /// <summary>
        /// Whether to defer the display of timing results until after all sets are measured.
        /// </summary>
        /// <remarks>
        /// <para>If <see langword="True"/> the display may not be updated for a long time.</para>
        /// </remarks>
        protected bool DeferTimingDisplay;

        /// <summary>
        /// Used as a multiplier in throughput calculations to denote the number of things per iteration.
        /// </summary>
        protected int ThroughputScale;

        /// <summary>
        /// Sets the defaults for the timing test.  Called during <see cref="SetUpAttribute"/>.
        /// </summary>
        /// <param name="defaultTimingCount">The number of sets of tests to run.</param>
        /// <param name="defaultRepeatCount">The number of times to repeat the test methods.</param>
        /// <param name="defaultGarbageCollectMode">How frequently to collect garbage.</param>
        /// <param name="defaultTimingMode">How frequently to display the total for a test set.</param>
        /// <param name="defaultPerformJITPass">Whether to run a just-in-time compiling pass
        /// prior to measuring.</param>
        /// <param name="defaultUseHighPriorityThread">Whether to run the timing as a high priority thread.</param>
        /// <param name="defaultTimingUnit">The time unit to use for displaying values.</param>
        /// <param name="defaultDeferTimingDisplay">Whether to defer the display of timing results
        /// until after all sets are measured.</param>
        /// <param name="defaultThroughputScale">Used as a multiplier in throughput calculations to denote
        /// the number of things per iteration.</param>
        protected TimingTestFixture(
            int defaultTimingCount = 10, int defaultRepeatCount = 20,
            GarbageCollectMode defaultGarbageCollectMode = GarbageCollectMode.PerRepeat,
            TimingMode defaultTimingMode = TimingMode.AutoByRepeatCount, bool defaultPerformJITPass = true,
            bool defaultUseHighPriorityThread = true, TimingUnit defaultTimingUnit = TimingUnit.Auto, bool defaultDeferTimingDisplay = false,
            int defaultThroughputScale = 1)
        {
            this.defaultTimingCount = defaultTimingCount;
            this.defaultRepeatCount = defaultRepeatCount;
            this.defaultGarbageCollectMode = defaultGarbageCollectMode;
            this.defaultTimingMode = defaultTimingMode;
            this.defaultPerformJITPass = defaultPerformJITPass;
            this.defaultUseHighPriorityThread = defaultUseHighPriorityThread;
            this.defaultTimingUnit = defaultTimingUnit;
            this.defaultDeferTimingDisplay = defaultDeferTimingDisplay;
            this.defaultThroughputScale = defaultThroughputScale;
            // Applies the defaults straight away so fields are valid even when no NUnit setup
            // runs, as when Run is called directly.
            ResetToDefaults();
        }

        /// <summary>
        /// NUnit calls this before each test, so changes a test makes to the timing fields do not
        /// carry into the next test.
        /// </summary>
        [SetUp]
        public void TimingTestFixtureSetup()
        {
            ResetToDefaults();
        }

        /// <summary>
        /// Sets the timing parameters to their recorded defaults.
        /// </summary>
        protected void ResetToDefaults()
        {
            TimingCount = defaultTimingCount;
            RepeatCount = defaultRepeatCount;
            GarbageCollectMode = defaultGarbageCollectMode;
            TimingMode = defaultTimingMode;
            PerformJITPass = defaultPerformJITPass;
            UseHighPriorityThread = defaultUseHighPriorityThread;
            TimingUnit = defaultTimingUnit;
            DeferTimingDisplay = defaultDeferTimingDisplay;
            ThroughputScale = defaultThroughputScale;
        }

        /// <summary>
        /// Performs the process once.
        /// </summary>
        /// <param name="processToTime">The process to time.</param>
        protected void ProfileProcess(TestDelegate processToTime)
        {
            processToTime();
        }

        /// <summary>
        /// Performs the process multiple times.
        /// </summary>
        /// <param name="repeatCount">The number of times to perform the <paramref name="processToTime"/>.</param>
        /// <param name="processToTime">The process to time.</param>
        protected void ProfileProcess(int repeatCount, TestDelegate processToTime)
        {
            while (repeatCount-- > 0)
            {
                processToTime();
            }
        }

        /// <summary>
        /// Times the the number of invocations of <paramref name="processToTime"/> that can be performed
        /// in a given amount of time.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to run the process (at least 100).</param>
        /// <param name="processToTime">The process to time.</param>
        /// <remarks>
        /// <para>Timing is performed according to the parameters calculated in the constructor or
        /// since the <see cref="ResetToDefaults"/> method was last called.</para>
        /// <para>Like <see cref="TimeProcess(TestDelegate)"/>, the <see cref="TimingCount"/> is the 
        /// number of times to perform the process.  However, the result is an estimate of the throughput
        /// per second.</para>
        /// </remarks>
        protected void TimeThroughput(int milliseconds, TestDelegate processToTime)
        {
            // Zero sets or zero repeats is a no-op. Note that this check, unlike the one in
            // TimeProcess, tests only for zero.
            if (TimingCount == 0 || RepeatCount == 0)
                return;

            milliseconds = Math.Max(milliseconds, 100);

            // Windows shorter than 100 ms are raised to 100 ms, so a caller passing 10 still
            // measures over 100 ms.
            var threadPriority = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = UseHighPriorityThread ? ThreadPriority.Highest : ThreadPriority.Normal;

            var results = new Result[TimingCount];
            var memWatcher = new MemWatcher();

            var measurementName = ThroughputScale == 1 ? "Iterations" : "Items";
            var isComplete = false;

            Console.WriteLine("Measuring throughput over {0:n0} ms; {1:n0} sets; GC Mode={2}",
                milliseconds, TimingCount, GarbageCollectMode);
            Console.WriteLine();

            // A single untimed call lets JIT compilation and first-use initialisation happen
            // before measurement.
            if (PerformJITPass)
                processToTime();

            // Start collects fully and records the baseline used for MemoryUsed and for the
            // uncollected total.
            memWatcher.Start();

            for (var iteration = 0; iteration < TimingCount; iteration++)
            {
                // Throughput collects before every set unless collection is off. PerSet and
                // PerRepeat behave the same here.
                if (GarbageCollectMode != GarbageCollectMode.Never)
                    memWatcher.CollectGarbage();

                // Resets the GC counters so each set reports only its own collections.
                memWatcher.Mark();

                var iterations = 0L;
                isComplete = false;

                // A pool thread ends the window by setting the flag after sleeping, so the
                // measuring loop makes no timer call between invocations. The window can overrun
                // by up to one invocation of the process.
                ThreadPool.QueueUserWorkItem(state => {
                    Thread.Sleep(milliseconds);
                    isComplete = true;
                });

                var timestampStart = Stopwatch.GetTimestamp();

                while (!isComplete)
                {
                    processToTime();
                    iterations++;
                }

                var timestampFinish = Stopwatch.GetTimestamp();
                var memoryUsage = memWatcher.MemoryUsed;

                var timeElapsed = (timestampFinish - timestampStart) * 1000.0 / Stopwatch.Frequency;
                // The real elapsed time differs from the requested window by the final invocation
                // and by sleep accuracy, so the count is scaled back to the nominal window. For
                // example, 1,000 iterations in 1,050 ms with a 1,000 ms window gives 1000 ×
                // 1000/1050 ≈ 952.
                var timeFactor = milliseconds / timeElapsed;

                iterations = (long) (iterations * timeFactor);

                var measurementOverMilliseconds = iterations * ThroughputScale;
                // Converts items per window to items per second. For example, 500 items in a 250
                // ms window gives 500 × 1000 / 250 = 2,000/sec.
                var measurement = measurementOverMilliseconds * 1000 / milliseconds;
                results[iteration] = new Result
                {
                    Iteration = iteration + 1,
                    Measurement = measurement,
                    MemoryUsage = memoryUsage
                };

                if (!DeferTimingDisplay)
                {
                    Console.Write("{0,2}:", iteration + 1);

                    if (milliseconds != 1000)
                        Console.Write(" {0}/{1:n0} ms={2:n0}.", measurementName, milliseconds, measurementOverMilliseconds);

                    Console.Write(" {0}/sec={1:n0}.", measurementName, measurement);
                    Console.Write(" {0}", memWatcher);

                    Console.WriteLine(" Memory used={0:n0} bytes.", memoryUsage);
                }
            }

            var memUncollected = memWatcher.Finish();

            if (DeferTimingDisplay)
            {
                foreach (var result in results)
                {
                    Console.Write("{0,2}:", result.Iteration);

                    if (milliseconds != 1000)
                        Console.Write(" {0}/{1:n0} ms={2:n0}.", measurementName, milliseconds, result.Measurement * milliseconds / 1000);

                    Console.Write(" {0}/sec={1:n0}.", measurementName, result.Measurement);
                    Console.Write(" {0}", memWatcher);

                    Console.WriteLine(" Memory used={0:n0} bytes.", result.MemoryUsage);
                }
            }

            if (memUncollected > 0)
                Console.WriteLine("Total memory uncollected = {0:n0} bytes", memUncollected);

            ShowStatistics(results, true, ShowThroughputStats);

            Thread.CurrentThread.Priority = threadPriority;
        }

        /// <summary>
        /// Times the execution of the given process according to the parameters calculated
        /// in the constructor or since the <see cref="ResetToDefaults"/> method was last called.
        /// </summary>
        /// <param name="processToTime">The method to time.</param>
        protected void TimeProcess(TestDelegate processToTime)
        {
            // A non-positive number of sets or repeats is a no-op.
            if (TimingCount <= 0 || RepeatCount <= 0)
                return;

            var threadPriority = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = UseHighPriorityThread ? ThreadPriority.Highest : ThreadPriority.Normal;

            var results = new Result[TimingCount];
            var timer = new Stopwatch();
            var memWatcher = new MemWatcher();
            // When true, one stopwatch span covers the whole set, so per-repeat garbage collection
            // is not done. Otherwise the stopwatch runs only around each call, and any per-repeat
            // collection stays outside the timed span.
            var perRepeat = TimingMode == TimingMode.PerSet ||
                TimingMode == TimingMode.AutoByRepeatCount && RepeatCount > 100;

            Console.WriteLine("Timing per {3}; {0:n0} sets; {1:n0} repeats per set; GC Mode={2}:",
                TimingCount, RepeatCount, GarbageCollectMode, perRepeat ? "Set" : "Process");
            Console.WriteLine();

            if (PerformJITPass)
                processToTime();

            memWatcher.Start();

            for (var iterationIndex = 0; iterationIndex < TimingCount; iterationIndex++)
            {
                if (GarbageCollectMode == GarbageCollectMode.PerSet)
                    memWatcher.CollectGarbage();

                memWatcher.Mark();
                timer.Reset();

                if (perRepeat)
                {
                    timer.Start();

                    for (var repeatIndex = 0; repeatIndex < RepeatCount; repeatIndex++)
                    {
                        processToTime();
                    }

                    timer.Stop();
                }
                else
                {
                    for (var repeatIndex = 0; repeatIndex < RepeatCount; repeatIndex++)
                    {
                        if (GarbageCollectMode == GarbageCollectMode.PerRepeat)
                            memWatcher.CollectGarbage();

                        timer.Start();
                        processToTime();
                        timer.Stop();
                    }
                }

                // One TimeSpan tick is 100 ns, so Measurement is held in nanoseconds. For example,
                // 12,345 ticks gives 1,234,500 ns.
                var nsElapsed = timer.Elapsed.Ticks * 100;
                var memoryUsage = memWatcher.MemoryUsed;

                results[iterationIndex] = new Result
                {
                    Iteration = iterationIndex + 1,
                    Measurement = nsElapsed,
                    MemoryUsage = memoryUsage
                };

                if (!DeferTimingDisplay)
                {
                    Console.Write("{0,2}: Total set time={1}.",
                        iterationIndex + 1, FormatTime(nsElapsed));
                    // With one repeat the average equals the set time, so it is omitted.
                    Console.Write(RepeatCount != 1 ? " Average process time={0}." : string.Empty,
                        FormatTime((double)nsElapsed/RepeatCount));
                    Console.Write(" {0}", memWatcher);

                    Console.WriteLine(" Memory used={0:n0} bytes.", memoryUsage);
                }
            }

            var collectionLeftover = memWatcher.Finish();

            if (DeferTimingDisplay)
            {
                foreach (var result in results)
                {
                    var nsElapsed = result.Measurement;
                    var memoryUsage = result.MemoryUsage;

                    Console.Write("{0,2}: Total set time={1}.", result.Iteration, FormatTime(nsElapsed));
                    Console.Write(RepeatCount != 1 ? " Average process time={0}." : string.Empty, FormatTime((double)nsElapsed/RepeatCount));
                    Console.Write(" {0}", memWatcher);

                    Console.WriteLine(" Memory used={0:n0} bytes.", memoryUsage);
                }
            }

            if (collectionLeftover > 0)
                Console.WriteLine("Total memory uncollected = {0:n0} bytes", collectionLeftover);

            ShowStatistics(results, false, ShowTimingStats);

            Thread.CurrentThread.Priority = threadPriority;
        }

        private static void ShowStatistics(IEnumerable<Result> results, bool orderDescending, ShowStatisticsDelegate showStatistics)
        {
            // Throughput sorts highest first and timing sorts lowest first, so the best results
            // always lead. On ties, throughput favours the earlier set and timing favours the
            // later one.
            var ordered = orderDescending
                ? results.OrderByDescending(result => result.Measurement).ThenBy(result => result.Iteration).ToArray()
                : results.OrderBy(result => result.Measurement).ThenByDescending(result => result.Iteration).ToArray();

            showStatistics("All:", ordered);

            // Also shows the best subsets, dropping one more worst set each pass down to 70% of
            // the sets. With 10 sets this gives groups of 9, 8 and 7. With 3 sets it gives only 3
            // × 0.7 = 2.1, so no subset is shown, because the loop needs groupCount ≥ 2.1.
            for (var groupCount = ordered.Length - 1; groupCount >= ordered.Length*0.7; groupCount--)
            {
                var other = ordered.Take(groupCount).ToArray();
                // Lists the excluded set numbers as compressed ranges, such as "3, 7-8".
                var title = "Best " + groupCount + ": (excludes " + string.Join(", ", BuildRangeList(results.Except(other).Select(result => result.Iteration).OrderBy(n => n)).ToArray()) + ").";
                showStatistics(title, other);
            }
        }

        /// <summary>
        /// Collapses an ascending sequence of integers into range strings. For example, 1,2,3,5,7,8
        /// yields "1-3", "5", "7-8". Values equal to the start of the current range are skipped. An
        /// empty source yields nothing.
        /// </summary>
        internal static IEnumerable<string> BuildRangeList(IEnumerable<int> source)
        {
            if (source.Any())
            {
                var enumerator = source.GetEnumerator();
                enumerator.MoveNext();
                var current = enumerator.Current;

                bool hasMore;
                do
                {
                    var start = current;
                    var range = 0;
                    hasMore = false;

                    while (enumerator.MoveNext())
                    {
                        current = enumerator.Current;

                        if (current != start)
                        {
                            // A gap ends this range. current already holds the first value of the
                            // next range, so the outer loop starts there without a further
                            // MoveNext.
                            if (current != start + range + 1)
                            {
                                hasMore = true;
                                break;
                            }

                            range++;
                        }
                    }

                    // A single value prints alone. A run prints as start-end.
                    var result = range == 0
                        ? start.ToString()
                        : start + "-" + (start + range);

                    yield return result;
                }
                while (hasMore);
            }
        }

        private void ShowTimingStats(string setName, IEnumerable<Result> results)
        {
            var fastest = results.Min(result => result.Measurement);
            var slowest = results.Max(result => result.Measurement);
            var average = results.Average(result => result.Measurement);
            var stdDevP = CalculateStdDevP(results);
            // In Auto mode the unit is chosen from the fastest set, so every figure on the line
            // uses the same unit.
            var timingUnit = TimingUnit == TimingUnit.Auto ? CalculateTimingUnit(fastest) : TimingUnit;

            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine(setName);
            sb.AppendFormat("Fastest: {0}, Slowest: {1}, Average: {2} ({3}), StdDevP: {4} ({5:n2}%)",
                      FormatTime(fastest, timingUnit),
                      FormatTime(slowest, timingUnit),
                      FormatTime(average, timingUnit), FormatTime(average/RepeatCount),
                      FormatTime(stdDevP, timingUnit), stdDevP/average*100);
            sb.AppendLine();

            Console.WriteLine(sb);
        }

        private static string FormatTime(double ns)
        {
            // Chooses the unit from the value itself. For example, 1,500 ns shows as "1.5 µs".
            return FormatTime(ns, CalculateTimingUnit((long)ns));
        }

        private static string FormatTime(double ns, TimingUnit timingUnit)
        {
            switch (timingUnit)
            {
                case TimingUnit.Nanoseconds:
                    return ns.ToString("###,0 ns");
                case TimingUnit.Microseconds:
                    var us = ns/1000.0;
                    return us.ToString("###,0.0 µs");
                case TimingUnit.Milliseconds:
                    var ms = ns/1000000.0;
                    return ms.ToString("###,0.000 ms");
                case TimingUnit.Seconds:
                    var sec = ns/1000000000.0;
                    return sec.ToString("###,0.000 s");
                default:
                    // Auto must be resolved by CalculateTimingUnit before formatting.
                    throw new ArgumentOutOfRangeException("timingUnit", "Cannot be Auto");
            }
        }

        /// <summary>
        /// Picks the largest unit in which the value is at least 1. For example, 999,999 ns gives
        /// microseconds and 1,000,000 ns gives milliseconds.
        /// </summary>
        private static TimingUnit CalculateTimingUnit(long ns)
        {
            if (ns >= 1000000000)
                return TimingUnit.Seconds;
            
            if (ns >= 1000000)
                return TimingUnit.Milliseconds;
            
            if (ns >= 1000)
                return TimingUnit.Microseconds;
            
            return TimingUnit.Nanoseconds;
        }

        private static void ShowThroughputStats(string setName, IEnumerable<Result> results)
        {
            var most = results.Max(result => result.Measurement);
            var least = results.Min(result => result.Measurement);
            var average = results.Average(result => result.Measurement);
            var stdDevP = CalculateStdDevP(results);

            Console.WriteLine();

            Console.WriteLine(setName);
            Console.WriteLine("Most: {0:n0}, Least: {1:n0}, Average: {2:n2}, StdDevP: {3:n2} ({4:n2}%)",
                most, least, average, stdDevP, stdDevP / average * 100);
        }

        /// <summary>
        /// Population standard deviation, dividing by n rather than n − 1. For example,
        /// measurements 2 and 4 have mean 3 and give sqrt((1 + 1) / 2) = 1.
        /// </summary>
        private static double CalculateStdDevP(IEnumerable<Result> results)
        {
            var runs = results.Count();
            var average = results.Average(timing => timing.Measurement);
            var totalNormalized = results.Aggregate(0.0, (total, next) => total + Math.Pow(next.Measurement - average, 2));

            return Math.Sqrt(totalNormalized/runs);
        }

        internal struct Result
        {
            public int Iteration;
            public long Measurement;
            public long MemoryUsage;

            public override string ToString()
            {
                return string.Format("{0}: Measurement={1}", Iteration, Measurement);
            }
        }

        /// <summary>
        /// Watches the memory and the garbage collector.
        /// </summary>
        public struct MemWatcher
        {
            private int zero;
            private int one;
            private int two;

            private long memoryAtStart;
            private long memoryAtFinish;

            /// <summary>
            /// Starts watching memory.
            /// </summary>
            public void Start()
            {
                memoryAtStart = GetTotalMemoryAfterCollect();
                memoryAtFinish = 0;

                Mark();
            }

            /// <summary>
            /// Forces garbage collection and returns the amount of memory freed.
            /// </summary>
            /// <returns>The amount of memory freed.</returns>
            /// <remarks>
            /// <para>All marks are changed by the amount of garbage collected, but the
            /// amount of garbage collected is only calculated on call.  The intention is to allow
            /// garbage collection to be timed separately.</para>
            /// </remarks>
            public long CollectGarbage()
            {
                // Collection counts are read before and after the forced collection, and the
                // difference is added to the marks. The forced collections then do not appear in
                // the GC counts reported by ToString.
                var zero0 = Zero;
                var one0 = One;
                var two0 = Two;

                var memAtStart = GC.GetTotalMemory(false);
                var memAtFinish = GetTotalMemoryAfterCollect();

                var zero1 = Zero;
                var one1 = One;
                var two1 = Two;

                zero += zero1 - zero0;
                one += one1 - one0;
                two += two1 - two0;

                // Positive when the collection freed memory. It can be negative if allocation on
                // other threads outpaces collection.
                return (memAtStart - memAtFinish);
            }

            private static long GetTotalMemoryAfterCollect()
            {
                // Collects repeatedly while total memory keeps falling, because finalizers can
                // release further objects for the next collection. It stops once memory stops
                // falling or after at most 21 passes.
                var loopCount = 20;

                var memAtStart = GC.GetTotalMemory(false);

                long memAtFinish;

                do
                {
                    GC.WaitForPendingFinalizers();
                    GC.Collect();

                    // memAtFinish holds the previous reading and memAtStart the new one, so the
                    // loop continues only while the latest collection reduced memory.
                    memAtFinish = memAtStart;
                    memAtStart = GC.GetTotalMemory(false);
                }
                while (loopCount-- > 0 && memAtStart < memAtFinish);

                return memAtStart;
            }

            /// <summary>
            /// Marks the current condition.
            /// </summary>
            /// <remarks>
            /// <para>The garbage collection level is marked.</para>
            /// </remarks>
            public void Mark()
            {
                zero = GC.CollectionCount(0);
                one = GC.CollectionCount(1);
                two = GC.CollectionCount(2);
            }

            /// <summary>
            /// The amount of memory that is allocated by the processes.
            /// </summary>
            public long TotalMemory
            {
                get { return GC.GetTotalMemory(false); }
            }

            /// <summary>
            /// The amount of memory that is allocated minus the amount allocated
            /// when <see cref="Start"/> was last called.
            /// </summary>
            public long MemoryUsed
            {
                // This uses the non-collecting reading, so it includes garbage not yet collected
                // since Start.
                get { return TotalMemory - memoryAtStart; }
            }

            /// <summary>
            /// Collects garbage, records the amount of memory at the finish, and returns
            /// the amount of memory still allocated since <see cref="Start"/>.
            /// </summary>
            /// <returns>The amount of memory remaining after the last collection compared to the start.</returns>
            public long Finish()
            {
                memoryAtFinish = GetTotalMemoryAfterCollect();

                // Memory still held after a full collection, compared with the baseline after
                // collection at Start.
                return memoryAtFinish - memoryAtStart;
            }

            /// <summary>
            /// These are GC counts since the last Mark, less any collections forced through
            /// CollectGarbage.
            /// </summary>
            private int Zero
            {
                get { return GC.CollectionCount(0) - zero; }
            }

            private int One
            {
                get { return GC.CollectionCount(1) - one; }
            }

            private int Two
            {
                get { return GC.CollectionCount(2) - two; }
            }

            /// <summary>
            /// The amount of memory at the last call to <see cref="Start"/>
            /// </summary>
            public long MemoryAtStart
            {
                get { return memoryAtStart; }
            }

            /// <summary>
            /// The amount of memory at the last call to <see cref="Finish"/>
            /// </summary>
            public long MemoryAtFinish
            {
                get { return memoryAtFinish; }
            }

            /// <summary>
            /// Describes the increase in garbage collector count since when Marked.
            /// </summary>
            public override string ToString()
            {
                return string.Format("GC({0}/{1}/{2}).", Zero, One, Two);
            }
        }
        /// <summary>
        /// Sorts methods so that those declared on base types come first. With reverse set, those
        /// on derived types come first, which gives teardown the mirror order of setup.
        /// </summary>
        private class BaseTypesFirstMethodInfoComparer : IComparer<MethodInfo>
        {
            private readonly bool reverse;

            public BaseTypesFirstMethodInfoComparer(bool reverse)
            {
                this.reverse = reverse;
            }

            public int Compare(MethodInfo m1, MethodInfo m2)
            {
                if (m1 == null || m2 == null)
                    return 0;

                var type1 = m1.DeclaringType;
                var type2 = m2.DeclaringType;

                // Methods on the same declaring type compare equal, so their relative order
                // depends on List.Sort.
                if (type1 == type2)
                    return 0;

                // Any pair where the first type is not a base of the second returns 1, including
                // unrelated types.
                var compare = type1.IsAssignableFrom(type2) ? -1 : 1;

                return reverse ? -compare : compare;
            }
        }

        private delegate void ShowStatisticsDelegate(string title, IEnumerable<Result> results);

        /// <summary>
        /// Performs the given test methods by running methods with <see cref="TestFixtureSetUpAttribute"/> once,
        /// the methods with <see cref="SetUpAttribute"/> before each methods, the test methods, 
        /// the methods with <see cref="TearDownAttribute"/> after each methods, then the methods with
        /// <see cref="TestFixtureTearDownAttribute"/> once.
        /// </summary>
        /// <param name="testMethods">The methods to be timed.</param>
        /// <remarks>
        /// <para>This method only performs the test methods declared in the same object as this object (where
        /// <see cref="TestDelegate.Target"/> equals this).</para>
        /// </remarks>
        public void Run(params TestDelegate[] testMethods)
        {
            if (testMethods == null || testMethods.Length == 0)
                return;

            // Teardown lists are reversed so that derived-class teardown runs before base-class
            // teardown.
            var setUpFixtures = GetMethodsWithAttribute<TestFixtureSetUpAttribute>();
            var tearDownFixtures = GetMethodsWithAttribute<TestFixtureTearDownAttribute>(true);
            var setUpMethods = GetMethodsWithAttribute<SetUpAttribute>();
            var tearDownMethods = GetMethodsWithAttribute<TearDownAttribute>(true);

            foreach (var method in setUpFixtures)
            {
                // Static methods are invoked with a null target. Instance methods are invoked on
                // this.
                method.Invoke(method.IsStatic ? null : this, null);
            }

            foreach (var test in testMethods)
            {
                // Only delegates bound to this instance are run. Other delegates are skipped
                // silently, because the setup and teardown methods act on this object.
                if (test.Target == this)
                {
                    foreach (var method in setUpMethods)
                    {
                        method.Invoke(method.IsStatic ? null : this, null);
                    }

                    Console.WriteLine();
                    test();

                    foreach (var method in tearDownMethods)
                    {
                        method.Invoke(method.IsStatic ? null : this, null);
                    }
                }
            }

            foreach (var method in tearDownFixtures)
            {
                method.Invoke(method.IsStatic ? null : this, null);
            }
        }

        private IEnumerable<MethodInfo> GetMethodsWithAttribute<T>(bool reverse  = false)
            where T : Attribute
        {
            var attributeName = typeof (T).FullName;
            var methods = new List<MethodInfo>();

            foreach (var method in GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            {
                foreach (var attribute in method.GetCustomAttributes(true))
                {
                    var attributeType = attribute.GetType();

                    // Attributes are matched by full type name rather than type identity, and
                    // derived attribute types also match through the base-type walk below.
                    if (attributeType.FullName == attributeName)
                    {
                        methods.Add(method);
                        break;
                    }

                    for (var baseType = attributeType; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
                    {
                        if (baseType.FullName == attributeName)
                        {
                            methods.Add(method);
                            break;
                        }
                    }
                }
            }

            // Base-class methods run first, or last when reverse is set, to match NUnit's setup
            // and teardown nesting.
            methods.Sort(new BaseTypesFirstMethodInfoComparer(reverse));

            return methods.ToArray();
        }

    }
}
