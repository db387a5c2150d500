/*
 * Plain data types shared by reading, statistics and drawing: activities, rows, traces and edges.
 * Activities are referred to everywhere by ushort id, and ActivityList turns ids back into names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace myPMlib
{
    public class Activity
    {
        public Activity(ushort id, string name)
        {
            Id = id;
            Name = name;
        }
        public ushort Id { get; set; }
        public string Name { get; set; }
    }

    public class ActivityList
    {
        public List<Activity> list = new List<Activity>();

        public string GetActivityName(ushort id)
        {
            // Linear search; returns null for an id not in the list.
            return list.Find(x => x.Id == id)?.Name;
        }
    }

    /// <summary>
    /// значения пользовательских столбцов строки: имя столбца - значение
    /// </summary>
    public class UserColumns
    {
        /// <summary>
        /// Keys are column names, with the "case:" prefix already removed from trace columns.
        /// </summary>
        public Dictionary<string, string> columns = new Dictionary<string, string>();
    }

    public class Row
    {
        public string caseId;
        /// <summary>
        /// Set by TryParseDate, so it holds UTC.
        /// </summary>
        public DateTime datetime;
        public ushort activityId;
        public UserColumns userTraceColumns = new UserColumns();
        public UserColumns userEventColumns = new UserColumns();
    }

    /// <summary>
    /// строки одного кейса в порядке времени
    /// </summary>
    public class Trace
    {
        /// <summary>
        /// Readers of the sorted file fill it in time order; nothing here enforces that.
        /// </summary>
        public List<Row> sortedCaseRows = new List<Row>();

        public override string ToString()
        {
            // Ids 0,2,1 give "0,2,1". Painter.DrawFilter splits trace filter values on ',' and
            // parses each part as an id.
            return string.Join(",", sortedCaseRows.Select(x => x.activityId));
        }

        public string ToStringFormat(LogInfo logInfo, bool withIds)
        {
            return string.Join(" -> ", sortedCaseRows.Select(x => ActivityText(logInfo, x.activityId, withIds)));
        }

        internal static string ActivityText(LogInfo logInfo, ushort id, bool withIds)
        {
            var name = logInfo.activityList.GetActivityName(id);
            // With withIds, an unknown id still shows as " (5)"; without it, the result is null.
            return withIds ? name + " (" + id + ")" : name;
        }
    }

    public class Edge
    {
        /// <summary>
        /// v1 is the source activity id and v2 the target.
        /// </summary>
        public ushort v1;
        public ushort v2;
        public int cnt;
        //длительности переходов, упорядочены по возрастанию
        public List<TimeSpan> times = new List<TimeSpan>();

        public TimeSpan minTime()
        {
            // Relies on times being in ascending order; an empty list gives zero.
            return times.Count > 0 ? times[0] : TimeSpan.Zero;
        }

        public TimeSpan medianTime()
        {
            return Statistics.LogStatistics.Median(times);
        }

        public TimeSpan maxTime()
        {
            // Last element is the largest under the same ordering; empty gives zero.
            return times.Count > 0 ? times[times.Count - 1] : TimeSpan.Zero;
        }

        public string ToStringFormat(LogInfo logInfo, bool withIds)
        {
            return Trace.ActivityText(logInfo, v1, withIds) + " -> " + Trace.ActivityText(logInfo, v2, withIds);
        }
    }
}
