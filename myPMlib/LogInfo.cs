/*
 * Metadata of one log file: its format, activities, statistics and user column names, stored as
 * JSON next to the log. Load builds it from the log path. It reads the .info.json if one exists
 * and sets the format from the extension. For a CSV without an info file, it takes the user
 * columns from the header. Every derived file path appends a suffix to the full log path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using myPMlib.Statistics;
using Newtonsoft.Json;

namespace myPMlib
{
    /// <summary>
    /// метаинформация журнала, хранится рядом с ним в &lt;log&gt;.info.json
    /// </summary>
    public class LogInfo
    {
        public enum Format { CSV, XES, Undefined }

        public class UserColumn
        {
            public string Name { get; set; }
        }

        internal const string TraceColumnPrefix = "case:";

        /// <summary>
        /// Not serialized; Load sets it from the path actually opened.
        /// </summary>
        [JsonIgnore]
        public string sourceLogPath;
        /// <summary>
        /// Not serialized; Load derives it from the file extension each time.
        /// </summary>
        [JsonIgnore]
        public Format format = Format.Undefined;
        public ActivityList activityList = new ActivityList();
        public LogStatistics statistics = new LogStatistics();
        public List<UserColumn> TraceUserColumns = new List<UserColumn>();
        public List<UserColumn> EventUserColumns = new List<UserColumn>();

        [JsonIgnore]
        public string GetSortedFilePath { get { return sourceLogPath + ".sorted.csv"; } }
        [JsonIgnore]
        public string GetPngFilePath { get { return sourceLogPath + ".png"; } }
        /// <summary>
        /// Suffixes follow the whole path, extension included: log.csv gives log.csv.info.json.
        /// </summary>
        internal string InfoFilePath { get { return sourceLogPath + ".info.json"; } }
        internal string TracesFilePath { get { return sourceLogPath + ".traces.json"; } }
        internal string ResultFilePath { get { return sourceLogPath + ".result.csv"; } }

        public static LogInfo Load(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Log file not found: " + path, path);
            var infoPath = path + ".info.json";
            // Members missing from the JSON keep their initializer values.
            var ret = File.Exists(infoPath) ? JsonConvert.DeserializeObject<LogInfo>(File.ReadAllText(infoPath)) : new LogInfo();
            ret.sourceLogPath = path;
            // Any extension other than .csv or .xes leaves the format Undefined.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".csv":
                    ret.format = Format.CSV;
                    break;
                case ".xes":
                    ret.format = Format.XES;
                    break;
            }
            // Points the statistics at this log's traces file, whether they were loaded or freshly
            // created.
            ret.statistics.tracesFilePath = ret.TracesFilePath;
            // Columns are read from the header only when there is no info file; otherwise the
            // saved column lists are kept.
            if (!File.Exists(infoPath) && ret.format == Format.CSV)
            {
                using (var reader = new CsvReader(path))
                    ret.SetUserColumns(reader.Header);
            }
            return ret;
        }

        internal void Save()
        {
            // Overwrites the info file with every member not marked JsonIgnore, including
            // activities and statistics.
            File.WriteAllText(InfoFilePath, JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// пользовательские столбцы из заголовка csv: case_id;activity;datetime;case:&lt;trace column&gt;...;&lt;event column&gt;...
        /// </summary>
        internal void SetUserColumns(string[] header)
        {
            // The first three columns are taken as case_id, activity and datetime by position, not
            // by name. Example: case_id;activity;datetime;case:region;cost gives trace column
            // region and event column cost.
            var user = header.Skip(3).ToList();
            TraceUserColumns = user.Where(x => x.StartsWith(TraceColumnPrefix)).Select(x => new UserColumn() { Name = x.Substring(TraceColumnPrefix.Length) }).ToList();
            EventUserColumns = user.Where(x => !x.StartsWith(TraceColumnPrefix)).Select(x => new UserColumn() { Name = x }).ToList();
        }
    }
}
