/*
 * Calls the form's helper methods directly through the harness and checks the rules the jobs rely
 * on. These are how readtable splits text, how CreateMatrixFile lays out a matrix file that
 * WriteMatrixFile and the expand records then fill, how BatchDelete acts on each dialog answer,
 * and what the two hash functions treat as equal. File arguments carry .bin, except for
 * GetMatrixFactorName and GetBinMatrixCount, which take the bare name.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// The rules the matrix jobs rest on: readtable, the matrix file layout, BatchDelete's answers
    /// and the two hashes.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void ReadtableDropsBlankLinesAndEmptyCellsAndNamesTheFirstShortLine()
        {
            using (FormHarness h = new FormHarness())
            {
                // Mixed \r\n and \n endings, blank lines and the empty cell between b and c all
                // vanish. Success returns an empty string, and the table comes back through the
                // second slot of args.
                object[] args = { "a\tb\t\tc\r\n\r\n\nd\te\tf\n", null };
                Assert.Equal("", h.Call("readtable", args));
                Assert.Equal(new[,] { { "a", "b", "c" }, { "d", "e", "f" } }, (string[,])args[1]);
                // A row shorter than the first makes readtable return that row's text instead of a
                // table.
                Assert.Equal("d\te", h.Call("readtable", "a\tb\tc\r\nd\te\r\ng\th\ti", null));
            }
        }

        [Fact]
        public void MatrixFileKeepsHeaderFlagsAndSlots()
        {
            using (FormHarness h = new FormHarness())
            {
                // Two names, three matrices and one factor name.
                h.Call("CreateMatrixFile", new[] { "p", "q" }, new[] { "m1", "m2", "m3" }, "X.bin", new[] { "f" });
                byte[] b = File.ReadAllBytes(h.Dir + "X.bin");
                // 3 ints, 6 lines "p\r\n"…"f\r\n" of 3 and 4 bytes, then 3 slots of 1 + 2·2·8 bytes.
                Assert.Equal(new[] { 3, 2, 12 + 3 * 2 + 4 * 3 + 3 }, new[] { 0, 4, 8 }.Select(i => System.BitConverter.ToInt32(b, i)));
                // The file is 33 + 99 = 132 bytes: every slot is allocated up front, and the third
                // int, 33, is the header length, where slot 0 begins.
                Assert.Equal(33 + 3 * 33, b.Length);
                Assert.Equal(new[] { "f" }, h.Call("GetMatrixFactorName", "X"));
                Assert.Equal(3, h.Call("GetBinMatrixCount", "X"));

                // A float matrix is accepted and read back as doubles (1.5 is exact in both), and
                // only slot 1's flag turns on.
                h.Call("WriteMatrixFile", new float[,] { { 0, 1.5f }, { 1.5f, 0 } }, 1, "X.bin");
                Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => (bool)h.Call("IsMatrixWrited", i, "X.bin")));
                double[][,] m = FormHarness.ReadBin(h.Dir + "X.bin", out string[] lines, out bool[] written);
                Assert.Equal(new double[,] { { 0, 1.5 }, { 1.5, 0 } }, m[1]);
                // An unwritten slot reads as zeros.
                Assert.Equal(new double[2, 2], m[2]);
            }
        }

        [Fact]
        public void ExpandRecordsAreReplacedAndRemoved()
        {
            using (FormHarness h = new FormHarness())
            {
                // Null factor names are allowed.
                h.Call("CreateMatrixFile", new[] { "p", "q" }, new[] { "0", "1" }, "L.bin", null);
                h.Call("WriteMatrixFile", new double[2, 2], 1, "L.bin");
                // Expand records are keyed by index, -1 included; writing index 0 again with three
                // bytes replaces its one-byte record.
                h.Call("WriteMatrixExpand", new byte[] { 9 }, -1, "L.bin");
                h.Call("WriteMatrixExpand", new byte[] { 1 }, 0, "L.bin");
                h.Call("WriteMatrixExpand", new byte[] { 2, 2 }, 1, "L.bin");
                h.Call("WriteMatrixExpand", new byte[] { 3, 3, 3 }, 0, "L.bin");
                Assert.Equal(new byte[] { 3, 3, 3 }, h.Call("ReadMatrixExpand", 0, "L.bin"));
                Assert.Equal(new byte[] { 2, 2 }, h.Call("ReadMatrixExpand", 1, "L.bin"));
                // RemoveMatrixExpand takes only the index. It drops record 1 and also clears
                // matrix 1's written flag, while records -1 and 0 survive.
                h.Call("RemoveMatrixExpand", 1);
                Assert.False((bool)h.Call("IsExpandExists", 1));
                Assert.False((bool)h.Call("IsMatrixWrited", 1, "L.bin"));
                Assert.Equal(new byte[] { 9 }, h.Call("ReadMatrixExpand", -1, "L.bin"));
                Assert.Equal(new byte[] { 3, 3, 3 }, h.Call("ReadMatrixExpand", 0, "L.bin"));
            }
        }

        [Fact]
        public void BatchDeleteFollowsTheAnswers()
        {
            using (FormHarness h = new FormHarness())
            {
                // The pattern matches the three D files but not mantel G.txt, which must survive
                // every run.
                string[] names = { "mantel aD1.txt", "mantel aD2.txt", "mantel aD3.txt" };
                System.Func<int> left = () => names.Count(n => File.Exists(h.Dir + n));
                foreach (string n in names) File.WriteAllText(h.Dir + n, "");
                File.WriteAllText(h.Dir + "mantel G.txt", "");

                // Yes deletes and asks again; No stops with false.
                h.Answers.Enqueue(DialogResult.Yes);
                h.Answers.Enqueue(DialogResult.No);
                // The harness answers each question from Answers in turn. One file goes on Yes,
                // then No at the second question stops the run, and those two questions are the
                // two messages.
                Assert.False((bool)h.Call("BatchDelete", "mantel *D*.txt"));
                Assert.Equal(2, left());
                Assert.Equal(2, h.Messages.Count);
                // A box closed any other way stops too.
                Assert.False((bool)h.Call("BatchDelete", "mantel *D*.txt"));
                Assert.Equal(2, left());
                // Cancel deletes this file and the rest without asking.
                h.Messages.Clear();
                h.Answers.Enqueue(DialogResult.Cancel);
                // One question is asked, then the other two files go without asking.
                Assert.True((bool)h.Call("BatchDelete", "mantel *D*.txt"));
                Assert.Equal(0, left());
                Assert.Single(h.Messages);
                // During a batch nothing is asked.
                foreach (string n in names) File.WriteAllText(h.Dir + n, "");
                h.Messages.Clear();
                // With isbatch set to 0, no questions are asked: all three files go and no message
                // is shown.
                h.Set("isbatch", 0);
                Assert.True((bool)h.Call("BatchDelete", "mantel *D*.txt"));
                Assert.Equal(0, left());
                Assert.Empty(h.Messages);
                Assert.True(File.Exists(h.Dir + "mantel G.txt"));
            }
        }

        [Fact]
        public void HashesFindRepeatsAndProportionalWeights()
        {
            using (FormHarness h = new FormHarness())
            {
                System.Func<string, uint> name = s => (uint)h.Call("HashUintString", s, 512);
                System.Func<string, uint> weights = s => (uint)h.Call("HashDoubleArrayString", s, 512);
                // Equal names hash equal, and the two different names here hash differently.
                Assert.Equal(name("pop 1"), name("pop 1"));
                Assert.NotEqual(name("pop 1"), name("pop 2"));
                // The weight hash sends an all-zero list to 0 and other lists elsewhere. Lists
                // that are multiples of each other, such as 0.5,1 and 1,2, hash equal, while order
                // and ratio both change the hash.
                Assert.Equal(0u, weights("0,0,0"));
                Assert.NotEqual(0u, weights("0,0,1"));
                Assert.Equal(weights("0.5,1"), weights("1,2"));
                Assert.Equal(weights("0.1,0.3"), weights("0.3,0.9"));
                Assert.NotEqual(weights("1,0"), weights("0,1"));
                Assert.NotEqual(weights("1,2"), weights("1,3"));
            }
        }
    }
}
