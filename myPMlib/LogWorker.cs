/*
 * Drives the processing of one log and reports progress through optional callbacks. Sort reads the
 * source (CSV or XES) fully into memory, orders rows by case id and then time, and writes the
 * sorted CSV. CaclStatistics, ProcessSortedFile and FindTrace all stream that sorted file and
 * group consecutive rows into cases, so Sort has to run first. CaclStatistics rebuilds the
 * activity list and saves both info and traces. The other two reuse the stored activity list,
 * adding any unknown names to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using myPMlib.Statistics;
using Newtonsoft.Json;

namespace myPMlib
{
    /// <summary>
    /// обработка журнала: сортировка, статистика, отбор кейсов, конвертация
    /// </summary>
    public class LogWorker
    {
        readonly LogInfo logInfo;
        /// <summary>
        /// Culture for progress messages, message box text and number formatting.
        /// </summary>
        readonly CultureInfo culture;

        /// <summary>
        /// Every callback is invoked with ?., so any of them may be left unset.
        /// </summary>
        public Action<int> SetValueAction;
        public Action<int> SetMaximumAction;
        public Action<string> SetMessageAction;
        public Action SetFinishedAction;
        public Action<string, string> ShowMessageBoxAction;
        public Action UpdateInfoAction;

        public LogWorker(LogInfo logInfo, CultureInfo culture)
        {
            this.logInfo = logInfo;
            this.culture = culture;
        }

        /// <summary>
        /// сортирует журнал по case_id, затем по времени и пишет &lt;log&gt;.sorted.csv
        /// </summary>
        public void Sort()
        {
            // A fresh list, so ids follow the order in which activity names first appear in the
            // source. The sorted file stores names, not ids.
            var activities = new ActivityList();
            var rows = ReadSource(activities);
            Message("Sorting {0:N0} rows", rows.Count);
            // Ordinal order agrees with the ordinal string equality ReadCases uses to split cases.
            // OrderBy is stable, so rows with equal case and time keep their file order.
            var sorted = rows.OrderBy(x => x.caseId, StringComparer.Ordinal).ThenBy(x => x.datetime);
            // Besides writing the file, WriteRows replaces the user column lists in logInfo, but
            // nothing here saves them.
            WriteRows(logInfo.GetSortedFilePath, sorted, activities);
            SetFinishedAction?.Invoke();
        }

        /// <summary>
        /// считает статистику по отсортированному файлу и сохраняет её рядом с журналом
        /// </summary>
        public void CaclStatistics()
        {
            var activities = new ActivityList();
            LogStatistics statistics;
            using (var reader = new CsvReader(logInfo.GetSortedFilePath))
            {
                // The sorted file's header now defines the user columns.
                logInfo.SetUserColumns(reader.Header);
                Message("Calculating statistics");
                // Aggregate enumerates ReadCases lazily, so it must finish inside the using block,
                // while the reader is still open.
                statistics = LogStatistics.Aggregate(ReadCases(reader, activities));
            }
            // Ids are reassigned in the order names first appear in the sorted file, replacing the
            // previous list.
            logInfo.activityList = activities;
            logInfo.statistics = statistics;
            statistics.tracesFilePath = logInfo.TracesFilePath;
            File.WriteAllText(logInfo.TracesFilePath, JsonConvert.SerializeObject(statistics.traces));
            // Saved after the assignments above, so the info file holds the new activities,
            // statistics and columns.
            logInfo.Save();
            SetFinishedAction?.Invoke();
            UpdateInfoAction?.Invoke();
        }

        /// <summary>
        /// статистика кейсов, прошедших фильтр, после модификаторов
        /// </summary>
        public LogStatistics ProcessSortedFile(Filter filter, GraphModifiers modifiers, bool saveResultToFile)
        {
            LogStatistics ret;
            using (var reader = new CsvReader(logInfo.GetSortedFilePath))
            using (var writer = saveResultToFile ? new CsvLogWriter(logInfo.ResultFilePath, logInfo.activityList, ColumnNames(logInfo.TraceUserColumns), ColumnNames(logInfo.EventUserColumns)) : null)
            {
                Message("Processing cases");
                // The chain is lazy: as Aggregate enumerates, each case is read, tested by the
                // filter before any modifier, modified, dropped if nothing is left, written, and
                // then counted. Only surviving cases reach the result file.
                var cases = ReadCases(reader, logInfo.activityList)
                    .Where(filter.IsGraphMeetsTheCondititons)
                    .Select(modifiers.Apply)
                    .Where(x => x.sortedCaseRows.Count > 0)
                    .Select(x =>
                    {
                        // This write runs as a side effect of enumeration, for exactly the cases
                        // Aggregate receives.
                        foreach (var row in x.sortedCaseRows)
                            writer?.Write(row);
                        return x;
                    });
                ret = LogStatistics.Aggregate(cases);
            }
            SetFinishedAction?.Invoke();
            return ret;
        }

        /// <summary>
        /// строки кейса из отсортированного файла, пустой Trace если не найден
        /// </summary>
        public Trace FindTrace(string caseId)
        {
            Trace ret = null;
            using (var reader = new CsvReader(logInfo.GetSortedFilePath))
            {
                Message("Searching case {0}", caseId);
                // Stops reading at the first case whose first row has the id, so a match near the
                // start reads little of the file.
                ret = ReadCases(reader, logInfo.activityList).FirstOrDefault(x => x.sortedCaseRows[0].caseId == caseId);
            }
            SetFinishedAction?.Invoke();
            // A case that is not found gives an empty Trace rather than null.
            return ret ?? new Trace();
        }

        /// <summary>
        /// пишет xes журнал в csv с тем же именем, возвращает путь
        /// </summary>
        public string ConvertXesToCSV()
        {
            var activities = new ActivityList();
            // Same name with .csv in place of the extension. An existing file of that name is
            // overwritten, and rows stay in XES order, unsorted.
            var path = Path.ChangeExtension(logInfo.sourceLogPath, ".csv");
            WriteRows(path, ReadXes(activities), activities);
            SetFinishedAction?.Invoke();
            return path;
        }

        void Message(string format, params object[] args)
        {
            SetMessageAction?.Invoke(string.Format(culture, format, args));
        }

        /// <summary>
        /// cnt is 1-based. The maximum is set once, on the first item, and the value is refreshed
        /// on items 1, 10001, 20001 and so on. percent is evaluated only then.
        /// </summary>
        void Progress(int cnt, Func<int> percent)
        {
            if (cnt == 1)
                SetMaximumAction?.Invoke(100);
            if (cnt % 10000 == 1)
                SetValueAction?.Invoke(percent());
        }

        static List<string> ColumnNames(List<LogInfo.UserColumn> columns)
        {
            return columns.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// A new name gets the current list count as its id: in an empty list, the third distinct
        /// name gets 2.
        /// </summary>
        static ushort ActivityId(ActivityList activities, Dictionary<string, ushort> ids, string name)
        {
            if (!ids.TryGetValue(name, out ushort id))
            {
                id = (ushort)activities.list.Count;
                activities.list.Add(new Activity(id, name));
                ids.Add(name, id);
            }
            return id;
        }

        /// <summary>
        /// Name-to-id lookup built from an existing list. If two activities share a name, the later
        /// one's id wins.
        /// </summary>
        static Dictionary<string, ushort> ActivityIds(ActivityList activities)
        {
            var ret = new Dictionary<string, ushort>();
            foreach (var activity in activities.list)
                ret[activity.Name] = activity.Id;
            return ret;
        }

        static bool TryParseDate(string text, out DateTime datetime)
        {
            // Text without an offset is taken as UTC; text with an offset is converted to UTC.
            // Either way the result has Kind Utc, and the writer's DateFormat output parses back.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out datetime);
        }

        /// <summary>
        /// строки журнала (csv или xes) в порядке файла
        /// </summary>
        List<Row> ReadSource(ActivityList activities)
        {
            // XES input is read whole by ReadXes, with its own skip reporting.
            if (logInfo.format == LogInfo.Format.XES)
                return ReadXes(activities);
            var ret = new List<Row>();
            var ids = ActivityIds(activities);
            int skipped = 0;
            int firstSkippedLine = 0;
            using (var reader = new CsvReader(logInfo.sourceLogPath))
            {
                Message("Reading {0}", Path.GetFileName(logInfo.sourceLogPath));
                for (var record = reader.ReadRecord(); record != null; record = reader.ReadRecord())
                {
                    // Counts skipped records too, so progress follows the file rather than the
                    // accepted rows.
                    Progress(ret.Count + skipped + 1, () => reader.Percent);
                    var row = ParseRow(reader.Header, record, activities, ids);
                    if (row != null)
                        ret.Add(row);
                    else if (skipped++ == 0)
                        firstSkippedLine = reader.LineNumber;
                }
            }
            if (skipped > 0)
                ShowMessageBoxAction?.Invoke(string.Format(culture, "{0:N0} rows could not be read and were skipped, the first at line {1:N0}", skipped, firstSkippedLine), "Sort");
            return ret;
        }

        static Row ParseRow(string[] header, string[] record, ActivityList activities, Dictionary<string, ushort> ids)
        {
            // Records with fewer than three fields or an unreadable date are rejected. An empty
            // activity name is still accepted as an activity.
            if (record.Length < 3 || !TryParseDate(record[2], out DateTime datetime))
                return null;
            var row = new Row() { caseId = record[0], activityId = ActivityId(activities, ids, record[1]), datetime = datetime };
            for (int i = 3; i < header.Length; i++)
            {
                // Missing trailing fields become empty strings; fields beyond the header are
                // ignored.
                var value = i < record.Length ? record[i] : "";
                // A "case:" header marks a trace column, stored without the prefix; any other
                // header is an event column.
                if (header[i].StartsWith(LogInfo.TraceColumnPrefix))
                    row.userTraceColumns.columns[header[i].Substring(LogInfo.TraceColumnPrefix.Length)] = value;
                else
                    row.userEventColumns.columns[header[i]] = value;
            }
            return row;
        }

        /// <summary>
        /// кейсы отсортированного файла, строки одного кейса идут подряд
        /// </summary>
        IEnumerable<Trace> ReadCases(CsvReader reader, ActivityList activities)
        {
            // A lazy iterator, so the reader must stay open until enumeration ends. It groups
            // consecutive rows with equal case ids. On unsorted input, one case would come out as
            // several traces.
            var ids = ActivityIds(activities);
            Trace trace = null;
            int cnt = 0;
            for (var record = reader.ReadRecord(); record != null; record = reader.ReadRecord())
            {
                // Counts every record, including rejected ones, to drive progress.
                Progress(++cnt, () => reader.Percent);
                var row = ParseRow(reader.Header, record, activities, ids);
                if (row == null)
                    continue;
                // A change of case id completes the current case. Ids a,a,b give [a,a] here and
                // [b] after the loop.
                if (trace != null && trace.sortedCaseRows[0].caseId != row.caseId)
                {
                    yield return trace;
                    trace = null;
                }
                if (trace == null)
                    trace = new Trace();
                trace.sortedCaseRows.Add(row);
            }
            // Emits the last case. An empty file, or one with only rejected rows, yields nothing.
            if (trace != null)
                yield return trace;
        }

        /// <summary>
        /// строки xes журнала в порядке файла
        /// </summary>
        List<Row> ReadXes(ActivityList activities)
        {
            var ret = new List<Row>();
            var ids = ActivityIds(activities);
            int skipped = 0;
            int firstSkippedLine = 0;
            using (var stream = File.OpenRead(logInfo.sourceLogPath))
            using (var reader = XmlReader.Create(stream))
            {
                Message("Reading {0}", Path.GetFileName(logInfo.sourceLogPath));
                // Skips the XML declaration and prolog and stops on the root element.
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    // Looks for trace elements at any depth, advancing one node at a time past
                    // everything else.
                    if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "trace")
                    {
                        reader.Read();
                        continue;
                    }
                    // Line of the trace start tag; skipped events report the line of their trace,
                    // not their own.
                    int line = ((IXmlLineInfo)reader).LineNumber;
                    // ReadFrom consumes the whole trace subtree and leaves the reader after it, so
                    // this branch needs no Read call.
                    var trace = (XElement)XNode.ReadFrom(reader);
                    var traceColumns = Attributes(trace);
                    // A trace without concept:name leaves caseId null, and its rows get "" as the
                    // case id.
                    traceColumns.TryGetValue("concept:name", out string caseId);
                    traceColumns.Remove("concept:name");
                    foreach (var xEvent in trace.Elements().Where(x => x.Name.LocalName == "event"))
                    {
                        // Progress comes from the raw stream position, which moves ahead in
                        // XmlReader buffer steps. Math.Max avoids dividing by zero on an empty
                        // file.
                        Progress(ret.Count + skipped + 1, () => (int)(100 * stream.Position / Math.Max(1, stream.Length)));
                        var eventColumns = Attributes(xEvent);
                        eventColumns.TryGetValue("concept:name", out string activity);
                        eventColumns.TryGetValue("time:timestamp", out string timestamp);
                        eventColumns.Remove("concept:name");
                        eventColumns.Remove("time:timestamp");
                        // Events without a name or with a missing or unreadable timestamp are
                        // skipped; TryParse returns false for null.
                        if (activity == null || !TryParseDate(timestamp, out DateTime datetime))
                        {
                            if (skipped++ == 0)
                                firstSkippedLine = line;
                            continue;
                        }
                        // Each row gets its own copy of the trace attributes, so rows do not share
                        // one dictionary.
                        ret.Add(new Row()
                        {
                            caseId = caseId ?? "",
                            activityId = ActivityId(activities, ids, activity),
                            datetime = datetime,
                            userTraceColumns = new UserColumns() { columns = new Dictionary<string, string>(traceColumns) },
                            userEventColumns = new UserColumns() { columns = eventColumns }
                        });
                    }
                }
            }
            if (skipped > 0)
                ShowMessageBoxAction?.Invoke(string.Format(culture, "{0:N0} events could not be read and were skipped, the first in the trace at line {1:N0}", skipped, firstSkippedLine), "Sort");
            return ret;
        }

        /// <summary>
        /// атрибуты xes элемента (string, date, int, float, boolean, id): ключ - значение
        /// </summary>
        static Dictionary<string, string> Attributes(XElement element)
        {
            var ret = new Dictionary<string, string>();
            // Only direct children are read, and nested event elements are excluded. Every value
            // is kept as text whatever its XES type, and a repeated key keeps the last value.
            foreach (var attribute in element.Elements())
            {
                var key = attribute.Attribute("key");
                var value = attribute.Attribute("value");
                if (key != null && value != null && attribute.Name.LocalName != "event")
                    ret[key.Value] = value.Value;
            }
            return ret;
        }

        /// <summary>
        /// пишет строки в csv, пользовательские столбцы в порядке первого появления
        /// </summary>
        void WriteRows(string path, IEnumerable<Row> rows, ActivityList activities)
        {
            // Materialized because the rows are enumerated three times: for both column lists and
            // for writing.
            var list = rows.ToList();
            // Distinct keeps the first occurrence of each name, so columns appear in first-seen
            // order across all rows.
            var traceColumns = list.SelectMany(x => x.userTraceColumns.columns.Keys).Distinct().ToList();
            var eventColumns = list.SelectMany(x => x.userEventColumns.columns.Keys).Distinct().ToList();
            logInfo.TraceUserColumns = traceColumns.Select(x => new LogInfo.UserColumn() { Name = x }).ToList();
            logInfo.EventUserColumns = eventColumns.Select(x => new LogInfo.UserColumn() { Name = x }).ToList();
            Message("Writing {0}", Path.GetFileName(path));
            using (var writer = new CsvLogWriter(path, activities, traceColumns, eventColumns))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // 100L keeps the product in long: i=5000 of 20000 gives 25.
                    Progress(i + 1, () => (int)(100L * i / list.Count));
                    writer.Write(list[i]);
                }
            }
        }
    }
}
