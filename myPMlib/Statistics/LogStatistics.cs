/*
 * Computes summary statistics of an event log in one pass over its cases: row and case counts, the
 * date range, start and end activity counts, edges between consecutive activities with their
 * transition times, and case durations per variant and overall. Aggregate fills edge and variant
 * dictionaries while it walks each case's rows. It then sorts them and turns each duration list
 * into TraceData through FromDurations, which sorts so that Median gets an ordered list. Variants
 * that are not held in memory are read lazily from a JSON file by tracesFromFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace myPMlib.Statistics
{
    /// <summary>
    /// длительности кейсов одного варианта (или всех кейсов)
    /// </summary>
    public class TraceData
    {
        public int cnt;
        public TimeSpan minTime;
        public TimeSpan medianTime;
        public TimeSpan maxTime;

        /// <summary>
        /// Sorts the caller's list in place, so min and max are its ends. An empty list gives cnt 0
        /// and zero times.
        /// </summary>
        internal static TraceData FromDurations(List<TimeSpan> durations)
        {
            durations.Sort();
            return new TraceData()
            {
                cnt = durations.Count,
                minTime = durations.Count > 0 ? durations[0] : TimeSpan.Zero,
                medianTime = LogStatistics.Median(durations),
                maxTime = durations.Count > 0 ? durations[durations.Count - 1] : TimeSpan.Zero
            };
        }
    }

    public class LogStatistics
    {
        public long rowCnt;
        public int caseCnt;
        public int traceCnt;
        public DateTime? minDate;
        public DateTime? maxDate;
        public Dictionary<ushort, int> startActivites = new Dictionary<ushort, int>();
        public Dictionary<ushort, int> endActivites = new Dictionary<ushort, int>();
        public List<Edge> edgesList = new List<Edge>();

        //варианты в памяти (после расчета) либо из файла <log>.traces.json
        internal List<Tuple<Trace, TraceData>> traces;
        internal string tracesFilePath;
        //длительности всех кейсов
        internal TraceData casesData = new TraceData();

        /// <summary>
        /// Reads only once: the result is cached in traces and returned on later calls, including
        /// the empty list given for a missing file or a null path.
        /// </summary>
        public List<Tuple<Trace, TraceData>> tracesFromFile()
        {
            if (traces == null)
            {
                traces = File.Exists(tracesFilePath)
                    ? JsonConvert.DeserializeObject<List<Tuple<Trace, TraceData>>>(File.ReadAllText(tracesFilePath))
                    : new List<Tuple<Trace, TraceData>>();
            }
            return traces;
        }

        /// <summary>
        /// медиана упорядоченного списка
        /// </summary>
        internal static TimeSpan Median(List<TimeSpan> sorted)
        {
            if (sorted.Count == 0)
                return TimeSpan.Zero;
            int middle = sorted.Count / 2;
            if (sorted.Count % 2 == 1)
                return sorted[middle];
            // An even count averages the two middle values by ticks, e.g. 2 and 5 minutes give 3.5
            // minutes.
            return TimeSpan.FromTicks((sorted[middle - 1].Ticks + sorted[middle].Ticks) / 2);
        }

        static void Increment(Dictionary<ushort, int> dictionary, ushort key)
        {
            // A missing key leaves cnt at 0, so the first hit stores 1.
            dictionary.TryGetValue(key, out int cnt);
            dictionary[key] = cnt + 1;
        }

        /// <summary>
        /// один проход по кейсам считает всю статистику
        /// </summary>
        internal static LogStatistics Aggregate(IEnumerable<Trace> cases)
        {
            var ret = new LogStatistics();
            var edges = new Dictionary<Tuple<ushort, ushort>, Edge>();
            var variants = new Dictionary<string, Tuple<Trace, List<TimeSpan>>>();
            var allDurations = new List<TimeSpan>();
            foreach (var trace in cases)
            {
                var rows = trace.sortedCaseRows;
                ret.caseCnt++;
                ret.rowCnt += rows.Count;
                // Start, end and duration take the first and last rows, so they rely on
                // sortedCaseRows being non-empty and in time order.
                Increment(ret.startActivites, rows[0].activityId);
                Increment(ret.endActivites, rows[rows.Count - 1].activityId);
                for (int i = 0; i < rows.Count; i++)
                {
                    if (ret.minDate == null || rows[i].datetime < ret.minDate)
                        ret.minDate = rows[i].datetime;
                    if (ret.maxDate == null || rows[i].datetime > ret.maxDate)
                        ret.maxDate = rows[i].datetime;
                    if (i == 0)
                        continue;
                    // Each consecutive pair is counted, repeats included: A,B,A,B adds 2 to the
                    // edge A to B and 1 to the edge B to A.
                    var key = Tuple.Create(rows[i - 1].activityId, rows[i].activityId);
                    if (!edges.TryGetValue(key, out Edge edge))
                    {
                        edge = new Edge() { v1 = key.Item1, v2 = key.Item2 };
                        edges.Add(key, edge);
                    }
                    edge.cnt++;
                    edge.times.Add(rows[i].datetime - rows[i - 1].datetime);
                }
                var duration = rows[rows.Count - 1].datetime - rows[0].datetime;
                allDurations.Add(duration);
                // Cases with equal ToString text form one variant, which keeps the first such case
                // as its representative.
                var traceKey = trace.ToString();
                if (!variants.TryGetValue(traceKey, out var variant))
                {
                    variant = Tuple.Create(trace, new List<TimeSpan>());
                    variants.Add(traceKey, variant);
                }
                variant.Item2.Add(duration);
            }
            foreach (var edge in edges.Values)
                edge.times.Sort();
            // Most frequent edges come first; the sort is stable, so ties keep first-seen order.
            ret.edgesList = edges.Values.OrderByDescending(x => x.cnt).ToList();
            // Variants are ordered by how many cases each has, and traceCnt is the number of
            // distinct variants.
            ret.traces = variants.Values.Select(x => Tuple.Create(x.Item1, TraceData.FromDurations(x.Item2))).OrderByDescending(x => x.Item2.cnt).ToList();
            ret.traceCnt = ret.traces.Count;
            ret.casesData = TraceData.FromDurations(allDurations);
            return ret;
        }
    }
}
