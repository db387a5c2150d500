/*
 * Tests the Filter conditions end to end against a small shared CSV log of four cases, c1 to c4.
 * Each check runs the filter through LogWorker.ProcessSortedFile with saving on, reads the case
 * ids back from the result file, and checks their count against the returned statistics. Further
 * tests cover AND combination of conditions, the order in which GraphModifiers apply, and edge and
 * trace selection through IsEdgeMeetsTheCondititons and IsGraphMeetsTheCondititons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using myPMlib;
using Xunit;
using FT = myPMlib.Filter.FilterType;
using OP = myPMlib.Filter.Operator;

namespace myPMlib.Tests
{
    /// <summary>
    /// All tests share one prepared log. The traces are 0,1,2 for c1 and c2, 0,2 for c3, and the
    /// single event 1 for c4.
    /// </summary>
    public class FilterTests
    {
        //ids: 0 - "Приём заявки", 1 - B, 2 - C
        static readonly LogInfo info = TestLog.Prepare(TestLog.Write("log.csv", TestLog.Csv));

        static List<ushort> Ids(params ushort[] ids)
        {
            return ids.ToList();
        }

        static TimeSpan Minutes(int minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Single throws if the edge is absent; the log has only 0&gt;1, 1&gt;2 and 0&gt;2.
        /// </summary>
        static Edge EdgeOf(int v1, int v2)
        {
            return info.statistics.edgesList.Single(x => x.v1 == v1 && x.v2 == v2);
        }

        /// <summary>
        /// case_id кейсов, прошедших одно условие (через файл результата, как с флажком "сохранять в файл")
        /// </summary>
        static string Cases(FT type, OP op, object value)
        {
            var filter = new Filter(info);
            filter.AddCondition(type, op, value);
            // A GraphModifiers with nothing added leaves every event in place.
            return Cases(filter, new GraphModifiers(info));
        }

        static string Cases(Filter filter, GraphModifiers modifiers)
        {
            // The true argument makes ProcessSortedFile write <log>.result.csv, which the next
            // line reads.
            var statistics = new LogWorker(info, TestLog.Culture).ProcessSortedFile(filter, modifiers, true);
            // Skips the header and keeps the first column in file order, one id per case even
            // though a case spans several rows.
            var ids = File.ReadAllLines(info.sourceLogPath + ".result.csv").Skip(1).Select(x => x.Split(';')[0]).Distinct().ToList();
            // The file and the returned case count must agree.
            Assert.Equal(ids.Count, statistics.caseCnt);
            return string.Join(" ", ids);
        }

        [Fact]
        public void StartEndAndActivityLists()
        {
            // Only c4 starts with B (id 1); NOT_IN gives the other three.
            Assert.Equal("c4", Cases(FT.START, OP.IN, Ids(1)));
            Assert.Equal("c1 c2 c3", Cases(FT.START, OP.NOT_IN, Ids(1)));
            // EQUAL acts like IN. c4's only event, B, is also its end, so it fails.
            Assert.Equal("c1 c2 c3", Cases(FT.END, OP.EQUAL, Ids(2)));
            Assert.Equal("c4", Cases(FT.END, OP.NOT_EQUAL, Ids(2)));
            Assert.Equal("c1 c2 c4", Cases(FT.ACTIVITY, OP.TRACE_CONTAINS, Ids(1)));
            Assert.Equal("c3", Cases(FT.ACTIVITY, OP.TRACE_NOT_CONTAINS, Ids(1)));
        }

        [Fact]
        public void EdgeAndEdgeTime()
        {
            // Only c3 goes straight from 0 to 2; c1 and c2 pass through B.
            Assert.Equal("c3", Cases(FT.EDGE, OP.TRACE_CONTAINS, new List<Edge> { EdgeOf(0, 2) }));
            Assert.Equal("c1 c2 c4", Cases(FT.EDGE, OP.TRACE_NOT_CONTAINS, new List<Edge> { EdgeOf(0, 2) }));
            //переходы 0 -> 1: c1 10 мин, c2 30 мин
            Assert.Equal("c2", Cases(FT.EDGE_TIME, OP.GREATER, Tuple.Create(EdgeOf(0, 1), Minutes(10), (TimeSpan?)null)));
            // c1's 10-minute transition equals the bound, so it passes GREATER_THAN but not
            // GREATER above.
            Assert.Equal("c1 c2", Cases(FT.EDGE_TIME, OP.GREATER_THAN, Tuple.Create(EdgeOf(0, 1), Minutes(10), (TimeSpan?)null)));
            Assert.Equal("c1", Cases(FT.EDGE_TIME, OP.LESS, Tuple.Create(EdgeOf(0, 1), Minutes(30), (TimeSpan?)null)));
            // BETWEEN 20..30 includes 30, which keeps c2.
            Assert.Equal("c2", Cases(FT.EDGE_TIME, OP.BETWEEN, Tuple.Create(EdgeOf(0, 1), Minutes(20), (TimeSpan?)Minutes(30))));
        }

        [Fact]
        public void TimeBetweenActivities()
        {
            //от "Приём заявки" до C: c1 40 мин, c2 90 мин, c3 60 мин; в c4 нет такой пары
            Assert.Equal("c2 c3", Cases(FT.TIME_BETWEEN_ACTIVITY, OP.GREATER, Tuple.Create(Ids(0), Ids(2), Minutes(50))));
            // c4 appears under neither GREATER nor LESS, because a missing pair fails whatever the
            // operator.
            Assert.Equal("c1", Cases(FT.TIME_BETWEEN_ACTIVITY, OP.LESS, Tuple.Create(Ids(0), Ids(2), Minutes(50))));
            // No case has 0 or 1 after C, so none passes even with a wide bound.
            Assert.Equal("", Cases(FT.TIME_BETWEEN_ACTIVITY, OP.LESS, Tuple.Create(Ids(2), Ids(0, 1), Minutes(500))));
        }

        [Fact]
        public void TraceKeyOneVertexTracesAndCaseId()
        {
            // The trace key lists activity ids separated by commas.
            Assert.Equal("c3", Cases(FT.TRACE, OP.IN, new List<string> { "0,2" }));
            Assert.Equal("c1 c2 c4", Cases(FT.TRACE, OP.NOT_IN, new List<string> { "0,2" }));
            // Drops c4, the only single-event case.
            Assert.Equal("c1 c2 c3", Cases(FT.ONE_EDGE_TRACE, OP.DEFAULT_EMPTY_FILTER_OPERATOR, null));
            Assert.Equal("c1 c4", Cases(FT.CASE_ID, OP.IN, new List<string> { "c1", "c4" }));
            // NOT_IN is the one operator that inverts the CASE_ID check.
            Assert.Equal("c2 c3", Cases(FT.CASE_ID, OP.NOT_IN, new List<string> { "c1", "c4" }));
        }

        [Fact]
        public void DateTimeAndDuration()
        {
            // Without an upper date the tuple's second item is null, which only BETWEEN reads.
            Tuple<DateTime?, DateTime?> Dates(string from, string to = null) => Tuple.Create((DateTime?)TestLog.Utc(from), to == null ? null : (DateTime?)TestLog.Utc(to));
            // c1 begins exactly at 09:00, and every event must be strictly later, so c1 fails.
            Assert.Equal("c2 c3 c4", Cases(FT.DATETIME, OP.GREATER, Dates("2024-01-01 09:00:00")));
            Assert.Equal("c3 c4", Cases(FT.DATETIME, OP.GREATER_THAN, Dates("2024-01-02 08:00:00")));
            Assert.Equal("c1", Cases(FT.DATETIME, OP.LESS, Dates("2024-01-01 10:00:00")));
            // c2's last event at 11:30 meets the inclusive bound.
            Assert.Equal("c1 c2", Cases(FT.DATETIME, OP.LESS_THAN, Dates("2024-01-01 11:30:00")));
            Assert.Equal("c1 c2", Cases(FT.DATETIME, OP.BETWEEN, Dates("2024-01-01 09:00:00", "2024-01-01 11:30:00")));

            //c1 40 мин, c2 90 мин, c3 60 мин, c4 0
            Tuple<TimeSpan?, TimeSpan?> Durations(int from, int? to = null) => Tuple.Create((TimeSpan?)Minutes(from), to == null ? null : (TimeSpan?)Minutes(to.Value));
            // c3's 60 minutes equals the bound, so GREATER excludes it and GREATER_THAN keeps it.
            Assert.Equal("c2", Cases(FT.TRACE_DURATION, OP.GREATER, Durations(60)));
            Assert.Equal("c2 c3", Cases(FT.TRACE_DURATION, OP.GREATER_THAN, Durations(60)));
            // Only c4, with zero duration, is under 40 minutes.
            Assert.Equal("c4", Cases(FT.TRACE_DURATION, OP.LESS, Durations(40)));
            Assert.Equal("c1 c4", Cases(FT.TRACE_DURATION, OP.LESS_THAN, Durations(40)));
            // Both ends are inclusive, so 40 and 60 pass and 90 does not.
            Assert.Equal("c1 c3", Cases(FT.TRACE_DURATION, OP.BETWEEN, Durations(40, 60)));
        }

        [Fact]
        public void UserTraceAndEventColumns()
        {
            KeyValuePair<string, string> Region(string text) => new KeyValuePair<string, string>("region", text);
            // region is a trace-level column, read from each case's first row.
            Assert.Equal("c1 c3", Cases(FT.USER_COLUMN_TRACE, OP.EQUAL, Region("south")));
            Assert.Equal("c2", Cases(FT.USER_COLUMN_TRACE, OP.TRACE_CONTAINS, Region("or")));
            // Every case but c2 lacks "or"; a case without the column would pass too.
            Assert.Equal("c1 c3 c4", Cases(FT.USER_COLUMN_TRACE, OP.TRACE_NOT_CONTAINS, Region("or")));
            // Only c4's region starts with "ea".
            Assert.Equal("c4", Cases(FT.USER_COLUMN_TRACE, OP.START_FROM, Region("ea")));
            Assert.Equal("c1 c2 c3", Cases(FT.USER_COLUMN_TRACE, OP.END_FROM, Region("th")));

            //cost: c1 1 2 3, c2 5 6 "9;0", c3 7 8, c4 1
            KeyValuePair<string, string> Cost(string text) => new KeyValuePair<string, string>("cost", text);
            // EQUAL on an event column passes when any one event matches, here c1's third.
            Assert.Equal("c1", Cases(FT.USER_COLUMN_EVENT, OP.EQUAL, Cost("3")));
            // c2's quoted value keeps its semicolon as text instead of splitting the field.
            Assert.Equal("c2", Cases(FT.USER_COLUMN_EVENT, OP.TRACE_CONTAINS, Cost(";")));
            // NOT_CONTAINS must hold for every event, so c1 and c4, each with a cost of 1, drop
            // out.
            Assert.Equal("c2 c3", Cases(FT.USER_COLUMN_EVENT, OP.TRACE_NOT_CONTAINS, Cost("1")));
            Assert.Equal("c2", Cases(FT.USER_COLUMN_EVENT, OP.START_FROM, Cost("9")));
            // Ordinal suffix match on any event; only c3 has a cost ending in 8.
            Assert.Equal("c3", Cases(FT.USER_COLUMN_EVENT, OP.END_FROM, Cost("8")));
        }

        [Fact]
        public void ConditionsCombineWithAnd()
        {
            var filter = new Filter(info);
            // START IN {0} keeps c1, c2 and c3; the bound below 70 minutes then drops c2 at 90.
            filter.AddCondition(FT.START, OP.IN, Ids(0));
            filter.AddCondition(FT.TRACE_DURATION, OP.LESS, Tuple.Create((TimeSpan?)Minutes(70), (TimeSpan?)null));
            Assert.Equal("c1 c3", Cases(filter, new GraphModifiers(info)));
        }

        [Fact]
        public void ModifiersInTheOrderAdded()
        {
            var delete = new GraphModifiers(info);
            // Deleting B empties c4, which leaves the result; c1 and c2 become 0,2 like c3.
            delete.AddModyfier(GraphModifiers.ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y, Ids(1));
            Assert.Equal("c1 c2 c3", Cases(new Filter(info), delete));
            var statistics = new LogWorker(info, TestLog.Culture).ProcessSortedFile(new Filter(info), delete, false);
            // 9 rows less the three B events leave 6, and the three remaining cases share the
            // single edge 0>2.
            Assert.Equal(6, statistics.rowCnt);
            Assert.Equal("0>2 3", string.Join(" ", statistics.edgesList.Select(x => x.v1 + ">" + x.v2 + " " + x.cnt)));

            var leave = new GraphModifiers(info);
            // With only an end list holding B, c1 and c2 stay; c3 has no B, and c4 is dropped as
            // well.
            leave.AddModyfier(GraphModifiers.ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y, Tuple.Create((List<ushort>)null, Ids(1)));
            Assert.Equal("c1 c2", Cases(new Filter(info), leave));
            leave = new GraphModifiers(info);
            // With only a start list holding B, c3 drops out.
            leave.AddModyfier(GraphModifiers.ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y, Tuple.Create(Ids(1), (List<ushort>)null));
            Assert.Equal("c1 c2 c4", Cases(new Filter(info), leave));
            // c1's first result row is its B event, so earlier events are gone, and the user
            // columns are written back.
            Assert.Equal("c1;B;2024-01-01 09:10:00.000;south;2", File.ReadAllLines(info.sourceLogPath + ".result.csv")[1]);

            //сначала оставить до B, потом удалить "Приём заявки": остается B; в обратном порядке не остается ничего
            var both = new GraphModifiers(info);
            both.AddModyfier(GraphModifiers.ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y, Tuple.Create((List<ushort>)null, Ids(1)));
            both.AddModyfier(GraphModifiers.ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y, Ids(0));
            // Modifiers apply in list order, so the same two give a different result once
            // reversed.
            Assert.Equal("c1 c2", Cases(new Filter(info), both));
            both.modifiers.Reverse();
            Assert.Equal("", Cases(new Filter(info), both));
        }

        [Fact]
        public void EdgesAndVariantsOfTheWindows()
        {
            var filter = new Filter(info);
            filter.AddCondition(FT.START, OP.IN, Ids(0));
            // Only IN conditions on START and END limit edges; here v1 must be 0.
            Assert.Equal(new[] { "0>1", "0>2" }, info.statistics.edgesList.Where(filter.IsEdgeMeetsTheCondititons).Select(x => x.v1 + ">" + x.v2));
            filter.AddCondition(FT.END, OP.IN, Ids(1));
            Assert.Equal(new[] { "0>1" }, info.statistics.edgesList.Where(filter.IsEdgeMeetsTheCondititons).Select(x => x.v1 + ">" + x.v2));

            //TracesWindow: без траекторий из одного события
            filter.ClearCondition();
            filter.AddCondition(FT.ONE_EDGE_TRACE);
            // c4's single-event trace "1" is dropped, and the order is that of tracesFromFile.
            Assert.Equal(new[] { "0,1,2", "0,2" }, info.statistics.tracesFromFile().Where(x => filter.IsGraphMeetsTheCondititons(x.Item1)).Select(x => x.Item1.ToString()));
        }
    }
}
