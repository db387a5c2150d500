/*
 * Reads and writes delimited text files. CsvReader takes the first line as the header and uses ';'
 * as the delimiter if the header contains one, otherwise ','. It then returns one record per
 * ReadRecord call; quoted fields may hold delimiters, doubled quotes and line breaks. It counts
 * physical lines so callers can report where a record started. CsvLogWriter always writes ';':
 * first a header of case_id, activity, datetime, "case:"-prefixed trace columns and event columns,
 * then one line per Row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace myPMlib
{
    /// <summary>
    /// чтение csv: первая строка - заголовок, разделитель ';' если он есть в заголовке, иначе ','; поля могут быть в кавычках
    /// </summary>
    public class CsvReader : IDisposable
    {
        readonly StreamReader reader;
        readonly char delimiter;
        /// <summary>
        /// Physical lines consumed so far: the header, each record's own line, and each LF inside
        /// quoted fields. LineNumber is derived from it.
        /// </summary>
        int lineNumber;

        public CsvReader(string path)
        {
            // The true argument turns on byte order mark detection, so a BOM does not become part
            // of the first header name.
            reader = new StreamReader(path, Encoding.UTF8, true);
            var headerLine = reader.ReadLine() ?? "";
            delimiter = headerLine.Contains(";") ? ';' : ',';
            // The header goes through the same Parse, so quoted header names work. The delimiter
            // must already be set here because Parse compares against it. After this call
            // lineNumber is 1.
            Header = Parse(new StringReader(headerLine), ref lineNumber);
        }

        public string[] Header { get; private set; }

        /// <summary>
        /// номер строки файла, с которой начинается последняя прочитанная запись
        /// </summary>
        public int LineNumber { get; private set; }

        /// <summary>
        /// доля прочитанного файла, 0..100
        /// </summary>
        internal int Percent
        {
            // Uses the position of the underlying stream, which StreamReader reads ahead in
            // buffers, so the value moves in jumps. For example, 250 of 1000 bytes gives 25.
            get { return reader.BaseStream.Length == 0 ? 100 : (int)(100 * reader.BaseStream.Position / reader.BaseStream.Length); }
        }

        /// <summary>
        /// следующая запись, null в конце файла
        /// </summary>
        public string[] ReadRecord()
        {
            // A file ending with a line break has nothing left here, so it yields no extra empty
            // record. A blank line in the middle still yields one record with a single empty
            // field.
            if (reader.Peek() < 0)
                return null;
            LineNumber = lineNumber + 1;
            return Parse(reader, ref lineNumber);
        }

        /// <summary>
        /// Reads characters until an unquoted CR or LF, or the end of input. A quote opens quoting
        /// anywhere in a field, not only at its start, and inside quotes every character except '"'
        /// is copied as is.
        /// </summary>
        string[] Parse(TextReader text, ref int line)
        {
            line++;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int c = text.Read(); c >= 0; c = text.Read())
            {
                char ch = (char)c;
                if (quoted)
                {
                    // Inside quotes, a doubled quote stands for one literal quote: "a""b" gives
                    // a"b.
                    if (ch == '"' && text.Peek() == '"')
                        field.Append((char)text.Read());
                    else if (ch == '"')
                        quoted = false;
                    else
                    {
                        // Only LF is counted, so a CRLF inside a quoted field adds one line, not
                        // two.
                        if (ch == '\n')
                            line++;
                        field.Append(ch);
                    }
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    // CRLF is consumed as one terminator; otherwise the next record would begin
                    // with the LF and come out empty.
                    if (ch == '\r' && text.Peek() == '\n')
                        text.Read();
                    break;
                }
                else
                    field.Append(ch);
            }
            // The field being built is added after the loop. A line with n delimiters gives n+1
            // fields, and an empty line gives one empty string.
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// запись строк журнала в csv: case_id;activity;datetime;case:&lt;trace column&gt;...;&lt;event column&gt;...
    /// </summary>
    internal class CsvLogWriter : IDisposable
    {
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Fields containing these characters are quoted. ',' is not included because this writer
        /// always separates with ';'.
        /// </summary>
        static readonly char[] quoted = { ';', '"', '\r', '\n' };
        readonly StreamWriter writer;
        readonly Dictionary<ushort, string> names;
        readonly List<string> traceColumns;
        readonly List<string> eventColumns;

        public CsvLogWriter(string path, ActivityList activities, List<string> traceColumns, List<string> eventColumns)
        {
            writer = new StreamWriter(path, false, new UTF8Encoding(false));
            // Maps activity ids to names for the activity column. ToDictionary throws if two
            // activities share an Id.
            names = activities.list.ToDictionary(x => x.Id, x => x.Name);
            this.traceColumns = traceColumns;
            this.eventColumns = eventColumns;
            // Trace columns get the "case:" prefix, so SetUserColumns and ParseRow can tell them
            // apart from event columns when the file is read back.
            WriteLine(new[] { "case_id", "activity", "datetime" }.Concat(traceColumns.Select(x => LogInfo.TraceColumnPrefix + x)).Concat(eventColumns));
        }

        public void Write(Row row)
        {
            // The activity name comes from the id, and names[...] throws if the id is not in the
            // list. The date uses invariant culture with milliseconds, which TryParseDate reads
            // back. Extra columns follow the constructor's lists, not the row's dictionaries.
            WriteLine(new[] { row.caseId, names[row.activityId], row.datetime.ToString(DateFormat, System.Globalization.CultureInfo.InvariantCulture) }
                .Concat(traceColumns.Select(x => Value(row.userTraceColumns, x)))
                .Concat(eventColumns.Select(x => Value(row.userEventColumns, x))));
        }

        static string Value(UserColumns userColumns, string name)
        {
            // A column the row lacks is written as an empty field.
            userColumns.columns.TryGetValue(name, out string value);
            return value ?? "";
        }

        void WriteLine(IEnumerable<string> fields)
        {
            // Example: a;b becomes "a;b", and say "x" becomes "say ""x""".
            writer.Write(string.Join(";", fields.Select(x => x.IndexOfAny(quoted) >= 0 ? "\"" + x.Replace("\"", "\"\"") + "\"" : x)));
            // Lines always end with LF, whatever the platform.
            writer.Write("\n");
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
