/*
 * Decides which cases of an event log pass a set of user conditions and which graph edges stay
 * shown. Conditions are kept as (type, operator, value) tuples in the order added.
 * IsGraphMeetsTheCondititons passes a trace only when every condition holds, and IsMet checks each
 * one against the trace's sorted rows. IsMet reads the value by condition type and uses Pairs for
 * consecutive transitions, Compare for time and date bounds, and IsTextMet for user columns.
 * IsEdgeMeetsTheCondititons reads only START and END conditions whose operator is IN.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace myPMlib
{
    /// <summary>
    /// условия отбора кейсов (все условия через И)
    /// </summary>
    public class Filter
    {
        public enum FilterType { DEFAULT_EMPTY_FILTER, START, ACTIVITY, END, EDGE, EDGE_TIME, TIME_BETWEEN_ACTIVITY, TRACE, ONE_EDGE_TRACE, DATETIME, TRACE_DURATION, CASE_ID, USER_COLUMN_TRACE, USER_COLUMN_EVENT }
        public enum Operator { DEFAULT_EMPTY_FILTER_OPERATOR, IN, NOT_IN, EQUAL, NOT_EQUAL, GREATER, GREATER_THAN, LESS, LESS_THAN, BETWEEN, TRACE_CONTAINS, TRACE_NOT_CONTAINS, START_FROM, END_FROM }

        readonly LogInfo logInfo;
        //тип, оператор, значение
        public List<Tuple<FilterType, Operator, object>> conditions = new List<Tuple<FilterType, Operator, object>>();

        public Filter(LogInfo logInfo)
        {
            this.logInfo = logInfo;
        }

        /// <summary>
        /// IsMet casts the value by type: List&lt;ushort&gt; for START, END and ACTIVITY,
        /// List&lt;Edge&gt; for EDGE, List&lt;string&gt; for TRACE and CASE_ID, tuples for the time
        /// kinds, and a string pair for user columns. A wrong type throws InvalidCastException when
        /// the filter is checked, not here. Types that ignore operator and value, such as
        /// ONE_EDGE_TRACE, can leave them at their defaults.
        /// </summary>
        public void AddCondition(FilterType type, Operator op = Operator.DEFAULT_EMPTY_FILTER_OPERATOR, object value = null)
        {
            conditions.Add(Tuple.Create(type, op, value));
        }

        public void ClearCondition()
        {
            conditions.Clear();
        }

        /// <summary>
        /// An empty list passes every trace, and All stops at the first condition that fails.
        /// </summary>
        public bool IsGraphMeetsTheCondititons(Trace trace)
        {
            return conditions.All(x => IsMet(x.Item1, x.Item2, x.Item3, trace));
        }

        public bool IsEdgeMeetsTheCondititons(Edge edge)
        {
            // Because && binds tighter than ||, a condition whose operator is not IN always
            // passes. An IN condition fails only when it is START and v1 is not listed, or END and
            // v2 is not listed. START IN {0} keeps 0>1 and 0>2, and adding END IN {1} leaves only
            // 0>1.
            return conditions.All(x => x.Item2 != Operator.IN
                || (x.Item1 != FilterType.START || ((List<ushort>)x.Item3).Contains(edge.v1))
                && (x.Item1 != FilterType.END || ((List<ushort>)x.Item3).Contains(edge.v2)));
        }

        /// <summary>
        /// START, END, TRACE_DURATION, CASE_ID and USER_COLUMN_TRACE index rows[0], so the trace
        /// needs at least one row.
        /// </summary>
        static bool IsMet(FilterType type, Operator op, object value, Trace trace)
        {
            var rows = trace.sortedCaseRows;
            switch (type)
            {
                case FilterType.START:
                case FilterType.END:
                    var activity = type == FilterType.START ? rows[0].activityId : rows[rows.Count - 1].activityId;
                    // Only IN and EQUAL require the activity to be listed; every other operator,
                    // such as NOT_IN or NOT_EQUAL, requires it to be absent.
                    return ((List<ushort>)value).Contains(activity) == (op == Operator.IN || op == Operator.EQUAL);
                case FilterType.ACTIVITY:
                    var activities = (List<ushort>)value;
                    // TRACE_CONTAINS needs at least one listed activity anywhere in the trace; any
                    // other operator needs none.
                    return rows.Any(x => activities.Contains(x.activityId)) == (op == Operator.TRACE_CONTAINS);
                case FilterType.EDGE:
                    var edges = (List<Edge>)value;
                    return Pairs(rows).Any(x => edges.Any(e => e.v1 == x.Item1.activityId && e.v2 == x.Item2.activityId)) == (op == Operator.TRACE_CONTAINS);
                case FilterType.EDGE_TIME:
                    var edgeTime = (Tuple<Edge, TimeSpan, TimeSpan?>)value;
                    // Passes when at least one occurrence of the transition v1 to v2 meets the
                    // bound. A missing upper bound becomes TimeSpan.Zero, which only BETWEEN
                    // reads. A 10-minute transition fails GREATER 10 and passes GREATER_THAN 10.
                    return Pairs(rows).Any(x => x.Item1.activityId == edgeTime.Item1.v1 && x.Item2.activityId == edgeTime.Item1.v2
                        && Compare(op, x.Item2.datetime - x.Item1.datetime, edgeTime.Item2, edgeTime.Item3.GetValueOrDefault()));
                case FilterType.TIME_BETWEEN_ACTIVITY:
                    var between = (Tuple<List<ushort>, List<ushort>, TimeSpan>)value;
                    // Takes the first row in the first list, then the first later row in the
                    // second list. If either is missing, the trace fails whatever the operator.
                    var first = rows.FindIndex(x => between.Item1.Contains(x.activityId));
                    var second = first < 0 ? -1 : rows.FindIndex(first + 1, x => between.Item2.Contains(x.activityId));
                    return second >= 0 && Compare(op, rows[second].datetime - rows[first].datetime, between.Item3, TimeSpan.Zero);
                case FilterType.TRACE:
                    // The key is trace.ToString(), such as "0,2"; IN requires it to be listed, and
                    // any other operator requires it to be absent.
                    return ((List<string>)value).Contains(trace.ToString()) == (op == Operator.IN);
                case FilterType.ONE_EDGE_TRACE:
                    // Ignores operator and value and drops traces of a single event.
                    return rows.Count > 1;
                case FilterType.DATETIME:
                    var dates = (Tuple<DateTime?, DateTime?>)value;
                    // Every row must meet the bound, not just the first. The lower date must be
                    // set, and a missing upper date becomes DateTime.MinValue, which only BETWEEN
                    // reads.
                    return rows.All(x => Compare(op, x.datetime, dates.Item1.Value, dates.Item2.GetValueOrDefault()));
                case FilterType.TRACE_DURATION:
                    var durations = (Tuple<TimeSpan?, TimeSpan?>)value;
                    // Duration is the last timestamp minus the first, so a one-event trace lasts
                    // zero.
                    return Compare(op, rows[rows.Count - 1].datetime - rows[0].datetime, durations.Item1.Value, durations.Item2.GetValueOrDefault());
                case FilterType.CASE_ID:
                    // Unlike START or TRACE, only NOT_IN inverts here; every other operator
                    // requires the case id to be listed.
                    return ((List<string>)value).Contains(rows[0].caseId) != (op == Operator.NOT_IN);
                case FilterType.USER_COLUMN_TRACE:
                    // Trace-level columns are read from the first row only.
                    return IsTextMet(op, (KeyValuePair<string, string>)value, rows[0].userTraceColumns);
                case FilterType.USER_COLUMN_EVENT:
                    var column = (KeyValuePair<string, string>)value;
                    // TRACE_NOT_CONTAINS must hold for every event, so one event with the text
                    // rejects the case. Other operators need just one matching event.
                    return op == Operator.TRACE_NOT_CONTAINS
                        ? rows.All(x => IsTextMet(op, column, x.userEventColumns))
                        : rows.Any(x => IsTextMet(op, column, x.userEventColumns));
                default:
                    // Types with no rule here, DEFAULT_EMPTY_FILTER included, pass every trace.
                    return true;
            }
        }

        /// <summary>
        /// Yields neighbouring rows lazily, n-1 pairs for n rows. Fewer than two rows yield
        /// nothing, so EDGE TRACE_CONTAINS and EDGE_TIME fail on them.
        /// </summary>
        static IEnumerable<Tuple<Row, Row>> Pairs(List<Row> rows)
        {
            for (int i = 1; i < rows.Count; i++)
                yield return Tuple.Create(rows[i - 1], rows[i]);
        }

        /// <summary>
        /// GREATER and LESS are strict, GREATER_THAN and LESS_THAN include the bound, and BETWEEN
        /// includes both a and b. With a at 60 minutes, 60 passes GREATER_THAN but not GREATER. Any
        /// other operator, EQUAL included, gives false.
        /// </summary>
        static bool Compare<T>(Operator op, T x, T a, T b) where T : IComparable<T>
        {
            switch (op)
            {
                case Operator.GREATER:
                    return x.CompareTo(a) > 0;
                case Operator.GREATER_THAN:
                    return x.CompareTo(a) >= 0;
                case Operator.LESS:
                    return x.CompareTo(a) < 0;
                case Operator.LESS_THAN:
                    return x.CompareTo(a) <= 0;
                case Operator.BETWEEN:
                    return x.CompareTo(a) >= 0 && x.CompareTo(b) <= 0;
                default:
                    return false;
            }
        }

        static bool IsTextMet(Operator op, KeyValuePair<string, string> column, UserColumns userColumns)
        {
            // A missing column reads as the empty string, so it fails EQUAL against non-empty text
            // but passes TRACE_NOT_CONTAINS.
            userColumns.columns.TryGetValue(column.Key, out string value);
            value = value ?? "";
            switch (op)
            {
                case Operator.EQUAL:
                    // == and string Contains compare ordinally, so letter case matters in every
                    // branch.
                    return value == column.Value;
                case Operator.TRACE_CONTAINS:
                    return value.Contains(column.Value);
                case Operator.TRACE_NOT_CONTAINS:
                    return !value.Contains(column.Value);
                case Operator.START_FROM:
                    return value.StartsWith(column.Value, StringComparison.Ordinal);
                case Operator.END_FROM:
                    return value.EndsWith(column.Value, StringComparison.Ordinal);
                default:
                    return false;
            }
        }
    }
}
