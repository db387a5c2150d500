using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using myPMlib.Statistics;

namespace myPMlib
{
    /// <summary>
    /// граф процесса в формате DOT и его отрисовка в PNG через Graphviz dot
    /// </summary>
    public class Painter
    {
        public enum DOT_FLAG { EDGE_SHOW_CNT, EDGE_SHOW_MIN_TIME, EDGE_SHOW_MED_TIME, EDGE_SHOW_MAX_TIME, TRACES_SHOW_CNT, TRACES_SHOW_MIN_TIME, TRACES_SHOW_MED_TIME, TRACES_SHOW_MAX_TIME }

        readonly LogInfo logInfo;
        readonly LogStatistics statistics;
        readonly CultureInfo culture;
        /// <summary>
        /// Flags accumulate over AddFlags calls. Duplicates do no harm because only Contains is
        /// used.
        /// </summary>
        readonly List<DOT_FLAG> flags = new List<DOT_FLAG>();
        /// <summary>
        /// DrawFilter appends here, so calling it twice repeats the lines.
        /// </summary>
        readonly List<string> filterLines = new List<string>();
        string header = "";

        public Painter(LogInfo logInfo, LogStatistics statistics, CultureInfo culture)
        {
            this.logInfo = logInfo;
            this.statistics = statistics;
            this.culture = culture;
        }

        public Painter AddFlags(List<DOT_FLAG> flags)
        {
            this.flags.AddRange(flags);
            return this;
        }

        public void DrawFilter(Filter filter, GraphModifiers modifiers)
        {
            foreach (var condition in filter.conditions)
            {
                var value = condition.Item3;
                //ключи траекторий - списки id действий
                if (condition.Item1 == Filter.FilterType.TRACE)
                    value = ((List<string>)value).Select(x => string.Join(" -> ", x.Split(',').Select(id => logInfo.activityList.GetActivityName(ushort.Parse(id))))).ToList();
                // Each line holds the condition type, the second tuple item and the value as text.
                filterLines.Add(condition.Item1 + " " + condition.Item2 + " " + Text(value));
            }
            foreach (var modifier in modifiers.modifiers)
                filterLines.Add(modifier.Item1 + " " + Text(modifier.Item2));
        }

        public void setHeader(string header)
        {
            this.header = header;
        }

        string Duration(TimeSpan time)
        {
            return time.ToString("g", culture);
        }

        /// <summary>
        /// значение условия текстом: имена действий и дуг вместо id
        /// </summary>
        string Text(object value)
        {
            // Case order matters: string is matched before IEnumerable, since a string is also
            // IEnumerable, and List<ushort> before the general list so ids become names. null
            // prints as "*", e.g. for an open end of a LEAVE range.
            switch (value)
            {
                case null:
                    return "*";
                case string text:
                    return text;
                case List<ushort> ids:
                    return "{" + string.Join(", ", ids.Select(logInfo.activityList.GetActivityName)) + "}";
                case Edge edge:
                    return edge.ToStringFormat(logInfo, false);
                case TimeSpan time:
                    return Duration(time);
                case DateTime date:
                    return date.ToString(culture);
                case IEnumerable list:
                    return "{" + string.Join(", ", list.Cast<object>().Select(Text)) + "}";
            }
            var type = value.GetType();
            if (type.Name.StartsWith("Tuple") || type.Name.StartsWith("KeyValuePair"))
                return string.Join(" ", type.GetProperties().Select(x => Text(x.GetValue(value))));
            return Convert.ToString(value, culture);
        }

        static string Quote(string text)
        {
            // Backslashes are escaped first, so the backslashes added for quotes are not doubled.
            // Newlines become \n, which dot draws as line breaks.
            return "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        }

        string ToDot()
        {
            var dot = new StringBuilder();
            dot.AppendLine("digraph G {");
            var label = new List<string>() { header };
            label.AddRange(filterLines);
            var cases = statistics.casesData;
            if (flags.Contains(DOT_FLAG.TRACES_SHOW_CNT))
                label.Add("cases: " + statistics.caseCnt.ToString("N0", culture));
            if (flags.Contains(DOT_FLAG.TRACES_SHOW_MIN_TIME))
                label.Add("min: " + Duration(cases.minTime));
            if (flags.Contains(DOT_FLAG.TRACES_SHOW_MED_TIME))
                label.Add("median: " + Duration(cases.medianTime));
            if (flags.Contains(DOT_FLAG.TRACES_SHOW_MAX_TIME))
                label.Add("max: " + Duration(cases.maxTime));
            // charset=UTF-8 matches the DOT file, which is written as UTF-8 without a BOM.
            dot.AppendLine("    graph [charset=\"UTF-8\", labelloc=t, label=" + Quote(string.Join("\n", label)) + "];");
            dot.AppendLine("    node [shape=box, style=rounded];");
            // Activities absent from starts, ends and edges get no node. Nodes are emitted once
            // each, sorted by id.
            var nodes = statistics.startActivites.Keys.Concat(statistics.endActivites.Keys)
                .Concat(statistics.edgesList.SelectMany(x => new[] { x.v1, x.v2 })).Distinct().OrderBy(x => x);
            foreach (var id in nodes)
                dot.AppendLine("    a" + id + " [label=" + Quote(logInfo.activityList.GetActivityName(id)) + "];");
            foreach (var edge in statistics.edgesList)
            {
                var edgeLabel = new List<string>();
                if (flags.Contains(DOT_FLAG.EDGE_SHOW_CNT))
                    edgeLabel.Add(edge.cnt.ToString("N0", culture));
                if (flags.Contains(DOT_FLAG.EDGE_SHOW_MIN_TIME))
                    edgeLabel.Add("min " + Duration(edge.minTime()));
                if (flags.Contains(DOT_FLAG.EDGE_SHOW_MED_TIME))
                    edgeLabel.Add("med " + Duration(edge.medianTime()));
                if (flags.Contains(DOT_FLAG.EDGE_SHOW_MAX_TIME))
                    edgeLabel.Add("max " + Duration(edge.maxTime()));
                // With no edge flags set, the label is an empty string.
                dot.AppendLine("    a" + edge.v1 + " -> a" + edge.v2 + " [label=" + Quote(string.Join("\n", edgeLabel)) + "];");
            }
            dot.AppendLine("}");
            return dot.ToString();
        }

        /// <summary>
        /// рисует граф в pngPath, возвращает текст ошибки или ""; без кейсов ничего не рисует
        /// </summary>
        public string ToPng(string pngPath, string dotExePath)
        {
            // The old image is deleted first, so an empty result or a failed run leaves no
            // outdated PNG behind.
            if (File.Exists(pngPath))
                File.Delete(pngPath);
            // No cases gives an empty string and no file, the same result as a successful run.
            if (statistics.caseCnt == 0)
                return "";
            if (!File.Exists(dotExePath))
                return "Graphviz dot not found: " + dotExePath;
            // The DOT file is written next to the PNG and left there.
            var dotPath = pngPath + ".dot";
            File.WriteAllText(dotPath, ToDot(), new UTF8Encoding(false));
            // Both paths are quoted so spaces in them survive as single arguments.
            var startInfo = new ProcessStartInfo(dotExePath, "-Tpng -o \"" + pngPath + "\" \"" + dotPath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read to the end before WaitForExit, so dot cannot stall on a
                // full error pipe.
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit code returns dot's error text; success returns "".
                return process.ExitCode == 0 ? "" : error;
            }
        }
    }
}
