/*
 * Checks the Painter's DOT and PNG output for a processed log. A sample log is prepared,
 * optionally filtered and modified, and run through LogWorker. The Painter is then asked to write
 * a PNG with the dot executable. The first test checks the node, edge and header labels in the
 * .dot text left next to the PNG. The second test covers a missing dot executable and a result
 * with no cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using myPMlib;
using Xunit;

namespace myPMlib.Tests
{
    public class PainterTests
    {
        /// <summary>
        /// Absolute path of the dot executable given to ToPng, so these tests need it installed at
        /// exactly this path.
        /// </summary>
        const string Dot = "/usr/bin/dot";

        [Fact]
        public void RenderOfFilteredResult()
        {
            var info = TestLog.Prepare(TestLog.Write("log.csv", TestLog.Csv));
            var filter = new Filter(info);
            // The start activity is chosen by id; the header check below shows that id 0 is "Приём
            // заявки" and that the modifier id 2 is C.
            filter.AddCondition(Filter.FilterType.START, Filter.Operator.IN, new List<ushort> { 0 });
            var modifiers = new GraphModifiers(info);
            modifiers.AddModyfier(GraphModifiers.ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y, new List<ushort> { 2 });
            var result = new LogWorker(info, TestLog.Culture).ProcessSortedFile(filter, modifiers, false);
            var painter = new Painter(info, result, TestLog.Culture).AddFlags(new List<Painter.DOT_FLAG> { Painter.DOT_FLAG.EDGE_SHOW_CNT, Painter.DOT_FLAG.EDGE_SHOW_MAX_TIME, Painter.DOT_FLAG.TRACES_SHOW_CNT });
            painter.DrawFilter(filter, modifiers);
            painter.setHeader("log.csv");

            // An empty string from ToPng means success here; the next line checks the 4-byte PNG
            // signature.
            Assert.Equal("", painter.ToPng(info.GetPngFilePath, Dot));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(info.GetPngFilePath).Take(4));
            // The DOT source is read from the PNG path with ".dot" appended.
            var dot = File.ReadAllText(info.GetPngFilePath + ".dot");
            Assert.Contains("a0 [label=\"Приём заявки\"]", dot);
            Assert.Contains("a1 [label=\"B\"]", dot);
            // No a2 node is expected, because deleting C leaves only two activities.
            Assert.DoesNotContain("a2 [", dot);
            //c1 и c2: "Приём заявки" -> B за 10 и 30 минут; c3 остается с одним событием
            Assert.Contains("a0 -> a1 [label=\"2\\nmax 0:30:00\"]", dot);
            // Only count and max-time flags were set, so no minimum time may appear on edges.
            Assert.DoesNotContain("min", dot);
            // The header joins the file name, each condition with activity names in braces, and
            // the number of cases, separated by DOT "\n" escapes.
            Assert.Contains("label=\"log.csv\\nSTART IN {Приём заявки}\\nDELETE_EVENTS_BETWEEN_X_AND_Y {C}\\ncases: 3\"", dot);
        }

        [Fact]
        public void NoDotOrNoCasesWritesNoPng()
        {
            var info = TestLog.Prepare(TestLog.Write("log.csv", TestLog.Csv));
            var result = new LogWorker(info, TestLog.Culture).ProcessSortedFile(new Filter(info), new GraphModifiers(info), false);
            // A dot path that does not exist makes ToPng return a non-empty message and write no
            // PNG.
            Assert.NotEqual("", new Painter(info, result, TestLog.Culture).ToPng(info.GetPngFilePath, info.sourceLogPath + ".no-dot"));
            Assert.False(File.Exists(info.GetPngFilePath));

            // A stale PNG is written first, so the last assertion proves that ToPng deletes it
            // when no case matches.
            File.WriteAllText(info.GetPngFilePath, "old");
            var filter = new Filter(info);
            filter.AddCondition(Filter.FilterType.CASE_ID, Filter.Operator.IN, new List<string> { "c9" });
            var empty = new LogWorker(info, TestLog.Culture).ProcessSortedFile(filter, new GraphModifiers(info), false);
            // Case c9 does not exist, so the result is empty; ToPng still returns "" but leaves no
            // file.
            Assert.Equal("", new Painter(info, empty, TestLog.Culture).ToPng(info.GetPngFilePath, Dot));
            Assert.False(File.Exists(info.GetPngFilePath));
        }
    }
}
