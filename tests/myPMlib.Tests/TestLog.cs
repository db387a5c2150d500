/*
 * Gives the tests a small CSV log and a small XES log in Russian locale settings. Write puts any
 * text into a fresh temporary folder. Prepare sorts the log, calculates its statistics and then
 * loads its LogInfo again.
 */
using System;
using System.Globalization;
using System.IO;
using myPMlib;

namespace myPMlib.Tests
{
    /// <summary>
    /// небольшие журналы, которые тесты пишут во временную папку
    /// </summary>
    static class TestLog
    {
        //c1: A B C (40 мин), c2: A B C (90 мин), c3: A C (60 мин), c4: B; две нечитаемые строки
        public const string Csv =
            "case_id;activity;datetime;case:region;cost\n" +
            "c2;Приём заявки;2024-01-01 10:00:00;north;5\n" +
            "c1;Приём заявки;2024-01-01 09:00:00;south;1\n" +
            "c1;B;2024-01-01 09:10:00;south;2\n" +
            "c5;B;not a date;south;1\n" +
            "c2;B;2024-01-01 10:30:00;north;6\n" +
            "c1;C;2024-01-01 09:40:00;south;3\n" +
            "c3;Приём заявки;2024-01-02 08:00:00;south;7\n" +
            "c6;B\n" +
            "c3;C;2024-01-02 09:00:00;south;8\n" +
            "c2;C;2024-01-01 11:30:00;north;\"9;0\"\n" +
            "c4;B;2024-01-03 12:00:00;east;1\n";

        /// <summary>
        /// Trace t2 comes before t1. Its timestamps carry a +01:00 offset, so its first event is at
        /// 09:15 UTC, while t1 uses +00:00. Cost appears only on t2's first event, and region is
        /// set at trace level.
        /// </summary>
        public const string Xes =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<log xes.version=\"1.0\" xmlns=\"http://www.xes-standard.org/\">\n" +
            "  <global scope=\"event\"><string key=\"concept:name\" value=\"__INVALID__\"/></global>\n" +
            "  <trace>\n" +
            "    <string key=\"concept:name\" value=\"t2\"/>\n" +
            "    <string key=\"region\" value=\"north\"/>\n" +
            "    <event>\n" +
            "      <string key=\"concept:name\" value=\"A\"/>\n" +
            "      <date key=\"time:timestamp\" value=\"2024-01-31T10:15:00.000+01:00\"/>\n" +
            "      <string key=\"org:resource\" value=\"Анна\"/>\n" +
            "      <int key=\"cost\" value=\"10\"/>\n" +
            "    </event>\n" +
            "    <event>\n" +
            "      <string key=\"concept:name\" value=\"B\"/>\n" +
            "      <date key=\"time:timestamp\" value=\"2024-01-31T11:15:00.000+01:00\"/>\n" +
            "      <string key=\"org:resource\" value=\"Boris\"/>\n" +
            "    </event>\n" +
            "  </trace>\n" +
            "  <trace>\n" +
            "    <string key=\"concept:name\" value=\"t1\"/>\n" +
            "    <string key=\"region\" value=\"south\"/>\n" +
            "    <event>\n" +
            "      <string key=\"concept:name\" value=\"A\"/>\n" +
            "      <date key=\"time:timestamp\" value=\"2024-01-30T08:00:00.000+00:00\"/>\n" +
            "      <string key=\"org:resource\" value=\"Boris\"/>\n" +
            "    </event>\n" +
            "  </trace>\n" +
            "</log>\n";

        /// <summary>
        /// Shared ru-RU culture, passed to every LogWorker and Painter in the tests.
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("ru-RU");

        public static string Write(string fileName, string text)
        {
            // Each call gets its own GUID-named folder, so tests can all reuse "log.csv" without
            // clashing; the folder is never removed here.
            var dir = Path.Combine(Path.GetTempPath(), "myPM-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, fileName);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// как кнопка "обновить статистику": сортировка, расчет, перечитывание LogInfo
        /// </summary>
        public static LogInfo Prepare(string path, Action<string, string> showMessageBox = null)
        {
            // A null showMessageBox is passed through unchanged when the caller gives no handler.
            var worker = new LogWorker(LogInfo.Load(path), Culture) { ShowMessageBoxAction = showMessageBox };
            worker.Sort();
            worker.CaclStatistics();
            // The LogInfo handed to the worker is not returned; a new Load of the same path is
            // returned instead.
            return LogInfo.Load(path);
        }

        public static DateTime Utc(string text)
        {
            // The text is parsed invariantly and only marked UTC, not shifted: "2024-01-01
            // 09:00:00" gives 09:00 with Kind Utc.
            return DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }
    }
}
