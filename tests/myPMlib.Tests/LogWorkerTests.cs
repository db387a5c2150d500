/*
 * Tests how LogWorker and LogInfo load, sort, measure and convert event logs. A CSV log is sorted
 * and measured. Its figures are checked against the freshly computed statistics and again after a
 * fresh LogInfo.Load reads them back from disk. An XES log is read with its trace and event
 * attributes, converted to CSV and prepared again to show the figures carry over. Case lookup and
 * format detection by extension are checked too, including unknown ids and a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using myPMlib;
using Xunit;

namespace myPMlib.Tests
{
    public class LogWorkerTests
    {
        /// <summary>
        /// Expected figures for the sample CSV are 9 readable rows in 4 cases, making 3 distinct
        /// traces. The median of two values is their mean: 0&gt;1 takes 10 and 30 minutes, giving
        /// 20, and 1&gt;2 takes 30 and 60, giving 45.
        /// </summary>
        static void AssertCsvFigures(LogInfo info)
        {
            var s = info.statistics;
            Assert.Equal(9, s.rowCnt);
            Assert.Equal(4, s.caseCnt);
            Assert.Equal(3, s.traceCnt);
            Assert.Equal(TestLog.Utc("2024-01-01 09:00:00"), s.minDate);
            Assert.Equal(TestLog.Utc("2024-01-03 12:00:00"), s.maxDate);
            //id в порядке первого появления в отсортированном файле
            Assert.Equal(new[] { "Приём заявки", "B", "C" }, info.activityList.list.Select(x => x.Name));
            Assert.Equal(new[] { 0, 1, 2 }, info.activityList.list.Select(x => (int)x.Id));
            // c1, c2 and c3 start with id 0 and c4 with id 1; the end counts mirror this with C.
            Assert.Equal(new Dictionary<ushort, int> { { 0, 3 }, { 1, 1 } }, s.startActivites);
            Assert.Equal(new Dictionary<ushort, int> { { 2, 3 }, { 1, 1 } }, s.endActivites);
            Assert.Equal(new[] { "0>1 2 10 20 30", "1>2 2 30 45 60", "0>2 1 60 60 60" },
                s.edgesList.Select(x => x.v1 + ">" + x.v2 + " " + x.cnt + " " + x.minTime().TotalMinutes + " " + x.medianTime().TotalMinutes + " " + x.maxTime().TotalMinutes));
            var traces = s.tracesFromFile();
            // Trace 0,1,2 covers c1 at 40 and c2 at 90 minutes, median 65; the single-event trace
            // lasts 0.
            Assert.Equal(new[] { "0,1,2 2 40 65 90", "0,2 1 60 60 60", "1 1 0 0 0" },
                traces.Select(x => x.Item1 + " " + x.Item2.cnt + " " + x.Item2.minTime.TotalMinutes + " " + x.Item2.medianTime.TotalMinutes + " " + x.Item2.maxTime.TotalMinutes));
            // The true flag adds each activity's id in parentheses; false gives names only.
            Assert.Equal("Приём заявки (0) -> B (1) -> C (2)", traces[0].Item1.ToStringFormat(info, true));
            Assert.Equal("B -> C", s.edgesList[1].ToStringFormat(info, false));
            Assert.Equal(new[] { "region" }, info.TraceUserColumns.Select(x => x.Name));
            Assert.Equal(new[] { "cost" }, info.EventUserColumns.Select(x => x.Name));
        }

        [Fact]
        public void SortAndStatisticsOfCsvLog()
        {
            var path = TestLog.Write("log.csv", TestLog.Csv);
            var messages = new List<string>();
            int finished = 0, updated = 0;
            var info = LogInfo.Load(path);
            Assert.Equal(LogInfo.Format.CSV, info.format);
            // Load alone reads no rows; the statistics fill only after Sort and CaclStatistics.
            Assert.Equal(0, info.statistics.rowCnt);
            var worker = new LogWorker(info, TestLog.Culture)
            {
                ShowMessageBoxAction = (text, caption) => messages.Add(text),
                SetFinishedAction = () => finished++,
                UpdateInfoAction = () => updated++
            };
            // Across these two calls, finished is expected to rise twice and the info update to
            // fire once.
            worker.Sort();
            worker.CaclStatistics();

            //нечитаемые строки пропущены, о них сказано
            Assert.Equal("2 rows could not be read and were skipped, the first at line 5", Assert.Single(messages));
            Assert.Equal(2, finished);
            Assert.Equal(1, updated);
            Assert.True(File.Exists(info.GetSortedFilePath));
            // The sorted file keeps the header, uses ';', writes times with milliseconds and ends
            // lines with a bare newline.
            Assert.StartsWith("case_id;activity;datetime;case:region;cost\nc1;Приём заявки;2024-01-01 09:00:00.000;south;1\n", File.ReadAllText(info.GetSortedFilePath));
            // A field that holds the separator is written back quoted.
            Assert.Contains("c2;C;2024-01-01 11:30:00.000;north;\"9;0\"\n", File.ReadAllText(info.GetSortedFilePath));
            AssertCsvFigures(info);
            //то же из <log>.info.json и <log>.traces.json
            AssertCsvFigures(LogInfo.Load(path));
        }

        [Fact]
        public void XesLogWithTraceAndEventAttributes()
        {
            var info = TestLog.Prepare(TestLog.Write("log.xes", TestLog.Xes));
            Assert.Equal(LogInfo.Format.XES, info.format);
            // Two traces hold three events in all.
            Assert.Equal(3, info.statistics.rowCnt);
            Assert.Equal(2, info.statistics.caseCnt);
            Assert.Equal(new[] { "region" }, info.TraceUserColumns.Select(x => x.Name));
            // Event attributes are listed in first-seen order, org:resource before cost.
            Assert.Equal(new[] { "org:resource", "cost" }, info.EventUserColumns.Select(x => x.Name));

            var trace = new LogWorker(info, TestLog.Culture).FindTrace("t2");
            // FindTrace returns t2's events in time order.
            Assert.Equal(new[] { TestLog.Utc("2024-01-31 09:15:00"), TestLog.Utc("2024-01-31 10:15:00") }, trace.sortedCaseRows.Select(x => x.datetime));
            // The trace attribute region is copied to every row, not just the first.
            Assert.Equal("north", trace.sortedCaseRows[1].userTraceColumns.columns["region"]);
            Assert.Equal("Анна", trace.sortedCaseRows[0].userEventColumns.columns["org:resource"]);
            Assert.Equal("10", trace.sortedCaseRows[0].userEventColumns.columns["cost"]);
            // An event without cost reads as an empty string, and the key is still present.
            Assert.Equal("", trace.sortedCaseRows[1].userEventColumns.columns["cost"]);
        }

        [Fact]
        public void ConvertXesToCsvKeepsTheFigures()
        {
            var xesPath = TestLog.Write("log.xes", TestLog.Xes);
            var xes = TestLog.Prepare(xesPath);
            // Conversion starts from a freshly loaded LogInfo and writes beside the source with a
            // .csv extension.
            var csvPath = new LogWorker(LogInfo.Load(xesPath), TestLog.Culture).ConvertXesToCSV();
            Assert.Equal(Path.ChangeExtension(xesPath, ".csv"), csvPath);
            //события в порядке файла
            Assert.StartsWith("case_id;activity;datetime;case:region;org:resource;cost\nt2;A;2024-01-31 09:15:00.000;north;Анна;10\n", File.ReadAllText(csvPath));

            var csv = TestLog.Prepare(csvPath);
            Assert.Equal(LogInfo.Format.CSV, csv.format);
            // Preparing the CSV again must give the same counts, dates, edges and event columns as
            // the XES.
            Assert.Equal(xes.statistics.rowCnt, csv.statistics.rowCnt);
            Assert.Equal(xes.statistics.caseCnt, csv.statistics.caseCnt);
            Assert.Equal(xes.statistics.traceCnt, csv.statistics.traceCnt);
            Assert.Equal(xes.statistics.minDate, csv.statistics.minDate);
            Assert.Equal(xes.statistics.maxDate, csv.statistics.maxDate);
            Assert.Equal(xes.statistics.edgesList.Select(x => x.ToStringFormat(xes, false) + x.cnt), csv.statistics.edgesList.Select(x => x.ToStringFormat(csv, false) + x.cnt));
            Assert.Equal(xes.EventUserColumns.Select(x => x.Name), csv.EventUserColumns.Select(x => x.Name));
        }

        [Fact]
        public void FindTraceByCaseId()
        {
            var info = TestLog.Prepare(TestLog.Write("log.csv", TestLog.Csv));
            var worker = new LogWorker(info, TestLog.Culture);
            var trace = worker.FindTrace("c3");
            Assert.Equal(new[] { "c3", "c3" }, trace.sortedCaseRows.Select(x => x.caseId));
            Assert.Equal("Приём заявки -> C", trace.ToStringFormat(info, false));
            Assert.Equal("7", trace.sortedCaseRows[0].userEventColumns.columns["cost"]);
            // An unknown or empty id gives an empty trace, not null.
            Assert.Empty(worker.FindTrace("c9").sortedCaseRows);
            Assert.Empty(worker.FindTrace("").sortedCaseRows);
        }

        [Fact]
        public void LoadOfUnknownExtensionAndMissingFile()
        {
            var path = TestLog.Write("log.TXT", "x");
            // Unknown extensions load as Undefined, and matching ignores letter case, as .CSV
            // shows.
            Assert.Equal(LogInfo.Format.Undefined, LogInfo.Load(path).format);
            Assert.Equal(LogInfo.Format.CSV, LogInfo.Load(TestLog.Write("log.CSV", TestLog.Csv)).format);
            // Load on a missing path throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => LogInfo.Load(path + ".missing"));
        }
    }
}
