/*
 * Tests the results jobs on a five-row Mantel results file. WithResults builds B.bin, which
 * supplies the factor names b1 and b2, writes the results file under the name the form forms from
 * comboBox2 and comboBox3, and sets alpha in comboBox8; the summary buttons then read both. Fdr
 * and the bonferroni test call the rule methods directly, passing an object array whose count
 * slots the call writes back.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// Job 6: the summaries, merging and replicating of Mantel results files; the fdr and
    /// bonferroni rules under them.
    /// </summary>
    public class ResultsTests
    {
        // id, R, P, R2, the X label with its factor weights (b1, b2).
        const string Results = "1\t0.1\t0.5\t0.01\tB1:1,1\r\n2\t0.3\t0.02\t0.09\tB2:1,0\r\n3\t0.6\t0.01\t0.36\tB3:0,1\r\n"
            + "4\t-0.4\t0.99\t0.16\tB4:1,1\r\n5\t0.2\t0.04\t0.04\tB5:1,3\r\n";

        static FormHarness WithResults()
        {
            FormHarness h = new FormHarness();
            // The single weight list only gives the file its shape; the factor weights of each row
            // come from its X label, after the colon.
            h.Call("CreateMatrixFile", new[] { "x", "y" }, new[] { "1,1" }, "B.bin", new[] { "b1", "b2" });
            File.WriteAllText(h.Dir + "mantel BG.txt", Results, Encoding.UTF8);
            h.Type("comboBox2", "B");
            h.Type("comboBox3", "G");
            h.Type("comboBox8", "0.1");
            return h;
        }

        // Shares of -ln(P) by factor weight, worked out by hand: b1 5.0683, b2 7.3709.
        const string Shares = "\r\n\r\nContribution of each factor (w*i)\r\n  b1: 0.4074\r\n  b2: 0.5926";

        /// <summary>
        /// Each row's −ln P is split over the factors in proportion to its weights, whatever its
        /// significance. For example, #5 (1,3) gives b1 a quarter of 3.2189. Summed, b1's 5.0683
        /// out of 12.4392 is 0.4074, and both rules give the same shares.
        /// </summary>
        [Fact]
        public void FdrSummarisesTheResultsFile()
        {
            // The P shown is the adjusted one (0.0500 for #3's raw 0.01), and rows that are not
            // significant count as r = 0.
            using (FormHarness h = WithResults())
            {
                h.Click("button13");
                // P·n/rank: #3 0.05, #2 0.05, #5 0.0667 are below 0.1; #4's mirrored 0.21·5 is not.
                Assert.Equal("Results: Max significant R: \r\n  #3: R=0.6000, P=0.0500, R2=0.3600\r\nMax significant R2: \r\n  #3: R=0.6000, P=0.0500, R2=0.3600\r\n"
                    + "FDR adjust with alpha=0.1\r\n  #total=5\r\n  #(r < 0)=0\r\n  #(r = 0)=2\r\n  #(r > 0)=3" + Shares, h.Messages.Single());
            }
        }

        [Fact]
        public void BonferroniSummarisesTheResultsFile()
        {
            using (FormHarness h = WithResults())
            {
                // Here the P shown is the raw 0.0100, and the four rows at or above the threshold
                // count as r = 0.
                h.Click("button18");
                // Only P < 0.1/5 = 0.02 counts: #3.
                Assert.Equal("Results: Max significant R: \r\n  #3: R=0.6000, P=0.0100, R2=0.3600\r\nMax significant R2: \r\n  #3: R=0.6000, P=0.0100, R2=0.3600\r\n"
                    + "Bonferroni adjust with alpha=0.1\r\n  #total=5\r\n  #(r < 0)=0\r\n  #(r = 0)=4\r\n  #(r > 0)=1" + Shares, h.Messages.Single());
            }
        }

        [Fact]
        public void SummaryOfAMissingResultsFileIsRefused()
        {
            using (FormHarness h = WithResults())
            {
                // comboBox4's L is inserted before .txt, so both summaries look for a file that is
                // absent and give the same message.
                h.Type("comboBox4", "L");
                h.Click("button13");
                h.Click("button18");
                Assert.Equal(new[] { "Error: Mantel tests results file 'mantel BG.L.txt' doesn't exist." }, h.Messages.Distinct());
            }
        }

        [Fact]
        public void MergeKeepsTheFirstRecordOfEachId()
        {
            using (FormHarness h = new FormHarness())
            {
                // r2 is written with a UTF-8 mark and r1 without. Although r2 is chosen first, the
                // merged file starts with r1's records, and r2's id 3 is dropped because r1
                // already holds it. Lines come out with the platform newline.
                File.WriteAllText(h.Dir + "r2.txt", "2\tb\r\n3\tlater\r\n", Encoding.UTF8);
                File.WriteAllText(h.Dir + "r1.txt", "1\ta\r\n3\tfirst\r\n");
                h.ChooseFiles("openFileDialog2", "r2.txt", "r1.txt");
                h.Click("button14");
                Assert.Equal("Done: Merged file saved in 'merged.txt'", h.Messages.Last());
                Assert.Equal("1\ta\r\n3\tfirst\r\n2\tb\r\n".Replace("\r\n", System.Environment.NewLine), File.ReadAllText(h.Dir + "merged.txt"));

                h.ChooseFiles("openFileDialog2", "r1.txt");
                h.Click("button14");
                Assert.Equal("Error: At least two files should be select.", h.Messages.Last());
            }
        }

        [Fact]
        public void ReplicatorRepeatsTheResultsFile()
        {
            using (FormHarness h = new FormHarness())
            {
                File.WriteAllText(h.Dir + "mantel DG.L.txt", "1\t2\r\n");
                // The replicator rewrites the results file in place with its content 175 times
                // over.
                h.Click("button19");
                Assert.Equal(string.Concat(Enumerable.Repeat("1\t2\r\n", 175)), File.ReadAllText(h.Dir + "mantel DG.L.txt"));
            }
        }

        /// <summary>
        /// Argument positions follow the rule methods: a 1-based id per P, two zero arrays, the P
        /// values, alpha, three counts at 5–7 that the call writes back into args, and two slots
        /// left null.
        /// </summary>
        static int[] Fdr(FormHarness h, double[] p, double alpha)
        {
            object[] args = { Enumerable.Range(1, p.Length).ToArray(), new double[p.Length], p, new double[p.Length], alpha, 0, 0, 0, null, null };
            h.Call("fdr", args);
            return new[] { (int)args[5], (int)args[6], (int)args[7] };
        }

        [Fact]
        public void FdrRanksTailsAndTies()
        {
            // The three counts are significant in the low tail, significant in the mirrored tail,
            // and, in every case here, all the rest.
            using (FormHarness h = new FormHarness())
            {
                // A lone test in its tail has rank 1: 0.001·2 < 0.05.
                Assert.Equal(new[] { 1, 0, 1 }, Fdr(h, new[] { 0.001, 0.5 }, 0.05));
                // Ties take the highest rank: 0.02·4/3 = 0.027 < 0.03 while 0.01·4/1 = 0.04 is not.
                Assert.Equal(new[] { 2, 0, 2 }, Fdr(h, new[] { 0.01, 0.02, 0.02, 0.5 }, 0.03));
                // The other tail is mirrored as 1 + 1/n − P: 50 tests at P = 1 give 0.01·100/50 = 0.02.
                Assert.Equal(new[] { 0, 50, 50 }, Fdr(h, Enumerable.Repeat(1.0, 50).Concat(Enumerable.Repeat(0.5, 50)).ToArray(), 0.05));
            }
        }

        [Fact]
        public void BonferroniThresholdIsAlphaOverN()
        {
            using (FormHarness h = new FormHarness())
            {
                // 0.0125 equals the threshold and is not counted, so the comparison is strict.
                double[] p = { 0.01, 0.0125, 0.5, 0.99 };
                object[] args = { new[] { 1, 2, 3, 4 }, new double[4], p, new double[4], 0.05, 0, 0, 0, null, null };
                h.Call("bonferroni", args);
                // 0.05/4 = 0.0125: only 0.01 is below; the mirror 1.25 − 0.99 is far above.
                Assert.Equal(new object[] { 1, 0, 3 }, args.Skip(5).Take(3));
            }
        }
    }
}
