/*
 * Tests the Mantel tab and the native mantel routine behind it. Input .bin files are written
 * through the form's own CreateMatrixFile and WriteMatrixFile from distance matrices of 8 seeded
 * random points, so the expected correlations can be recomputed here with Pearson and Partial. Tab
 * tests type file names and settings, click a button and wait until the tabs are enabled and
 * timer2 has stopped. They then read "mantel …txt", whose tab-separated lines start with the
 * combination number. The last tests call mantel directly with pointers from the form's At,
 * checking partial correlations, masks, permutation blocks and the growth of the permutation
 * count.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// Mantel tests of the Mantel tab (button5 Test, button10 Continue, graphics devices, batch,
    /// FDR/Bonferroni) and the rules of the native mantel underneath.
    /// </summary>
    public class MantelTests
    {
        /// <summary>
        /// Eight names, so every matrix is 8×8 and its upper triangle has 28 pairs.
        /// </summary>
        static readonly string[] Sites = { "s1", "s2", "s3", "s4", "s5", "s6", "s7", "s8" };

        /// <summary>Distances between 8 fixed random sites, w weighting their three coordinates.</summary>
        static double[,] Dist(double w0, double w1, double w2, int seed = 1)
        {
            // A given seed always draws the same points, so calls with one seed differ only in
            // their weights, while Dist(0, 1, 1, 2) uses unrelated points.
            Random rnd = new Random(seed);
            double[][] pts = Sites.Select(s => new[] { rnd.NextDouble(), rnd.NextDouble(), rnd.NextDouble() }).ToArray();
            double[,] m = new double[8, 8];
            // The result is symmetric with a zero diagonal, and a weight of 0 drops that
            // coordinate.
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 8; j++)
                    m[i, j] = Math.Sqrt(w0 * Sq(pts[i][0] - pts[j][0]) + w1 * Sq(pts[i][1] - pts[j][1]) + w2 * Sq(pts[i][2] - pts[j][2]));
            return m;
        }

        static double Sq(double x) { return x * x; }

        /// <summary>Pearson r of the upper triangles, pairs with mask 0 left out.</summary>
        static double Pearson(double[,] a, double[,] b, double[,] mask = null)
        {
            // j runs from i + 1 to 7, so only pairs with i < j count: 28 without a mask, fewer
            // where the mask holds 0.
            var pairs = (from i in Enumerable.Range(0, 8) from j in Enumerable.Range(i + 1, 7 - i)
                         where mask == null || mask[i, j] != 0 select Tuple.Create(a[i, j], b[i, j])).ToList();
            double ma = pairs.Average(t => t.Item1), mb = pairs.Average(t => t.Item2);
            return pairs.Sum(t => (t.Item1 - ma) * (t.Item2 - mb)) /
                Math.Sqrt(pairs.Sum(t => Sq(t.Item1 - ma)) * pairs.Sum(t => Sq(t.Item2 - mb)));
        }

        /// <summary>Partial correlation of x and y given z from their correlations.</summary>
        static double Partial(double rxy, double rxz, double ryz)
        {
            // Applying this to three first-order partials gives the second-order value used in
            // PartialMantelWithOneAndSeveralCovariates.
            return (rxy - rxz * ryz) / Math.Sqrt((1 - rxz * rxz) * (1 - ryz * ryz));
        }

        /// <summary>Writes file.bin through the program's own CreateMatrixFile and WriteMatrixFile;
        /// only the first `written` matrices are stored (all when -1).</summary>
        static void Bin(FormHarness h, string file, string[] sites, double[][,] mats, int written = -1)
        {
            // Matrix names are the file name plus "m" and a number, such as Xm1, which result rows
            // later show as "X1:Xm1".
            h.Call("CreateMatrixFile", sites, mats.Select((m, i) => file + "m" + (i + 1)).ToArray(), h.Dir + file + ".bin", null);
            // WriteMatrixFile is found by its parameter types among non-public instance methods
            // and called once per stored matrix with its index; stopping early leaves the later
            // matrices uncalculated.
            MethodInfo write = typeof(测绘截图.Form1).GetMethod("WriteMatrixFile", BindingFlags.Instance | BindingFlags.NonPublic,
                null, new[] { typeof(double[,]), typeof(int), typeof(string) }, null);
            for (int i = 0; i < (written < 0 ? mats.Length : written); i++) write.Invoke(h.Form, new object[] { mats[i], i, h.Dir + file + ".bin" });
        }

        static FormHarness Window(string min = "99", string max = "999", string step = "100", int threads = 2, int beg = 1, int end = 100)
        {
            FormHarness h = new FormHarness();
            // All listed boxes start empty, so only what a test types is used.
            foreach (string c in new[] { "comboBox4", "comboBox9", "comboBox10", "comboBox11", "comboBox12", "comboBox16", "comboBox17",
                "comboBox18", "comboBox19", "comboBox20", "comboBox21", "textBox10", "textBox11", "textBox12" }) h.Type(c, "");
            // comboBox1, comboBox13 and comboBox14 take the permutation min, max and step.
            h.Type("comboBox1", min); h.Type("comboBox13", max); h.Type("comboBox14", step); h.Type("comboBox8", "0.05");
            h.Get<NumericUpDown>("numericUpDown6").Value = threads;
            // beg and end set the 1-based range of combinations.
            h.Get<NumericUpDown>("numericUpDown7").Value = beg;
            h.Get<NumericUpDown>("numericUpDown8").Value = end;
            return h;
        }

        /// <summary>Clicks the button and waits until the run has ended (the tabs are enabled again).</summary>
        static void Run(FormHarness h, string button)
        {
            h.Click(button);
            // Both conditions must hold: tabs enabled and timer2 stopped.
            Assert.True(h.WaitFor(() => h.Get<TabControl>("tabControl1").Enabled && !h.Get<Timer>("timer2").Enabled));
        }

        static string[][] Rows(FormHarness h, string file)
        {
            // Lines are sorted by their first column as a number, so row i is combination i + 1
            // whatever order they were written in.
            return File.ReadAllLines(h.Dir + file).Select(l => l.Split('\t')).OrderBy(r => int.Parse(r[0])).ToArray();
        }

        static double Col(string[] row, int i) { return double.Parse(row[i]); }

        [Fact]
        public void TestWritesOneRowPerCombinationInTheRange()
        {
            double[][,] xs = { Dist(1, 1, 0), Dist(1, 0, 1), Dist(0, 1, 1) };
            // Only combinations 1 and 2 of the three X matrices are run.
            using (FormHarness h = Window(end: 2))
            {
                Bin(h, "X", Sites, xs);
                Bin(h, "Y", Sites, new[] { Dist(1, 1, 0.3) });
                h.Type("comboBox2", "X"); h.Type("comboBox3", "Y");
                Run(h, "button5");
                string[][] rows = Rows(h, "mantel XY.txt");
                Assert.Equal(new[] { "1", "2" }, rows.Select(r => r[0]));
                Assert.Equal(2, h.Get<ListView>("listView2").Items.Count);
                // The library was freed and loaded again by name after the run.
                Assert.NotEqual(IntPtr.Zero, h.Get<IntPtr>("MantelDll"));
                for (int i = 0; i < 2; i++)
                {
                    double r = Pearson(xs[i], Dist(1, 1, 0.3));
                    // Column 1 is r, column 3 is r² and column 2 is p.
                    Assert.Equal(r, Col(rows[i], 1), 1e-9);
                    Assert.Equal(r * r, Col(rows[i], 3), 1e-9);
                    // With at most 999 permutations the smallest p allowed is 1/1000.
                    Assert.InRange(Col(rows[i], 2), 1 / 1000.0, 1);
                    // Column 4 labels the X matrix by file name plus number, then its matrix name.
                    Assert.Equal("X" + (i + 1) + ":Xm" + (i + 1), rows[i][4]);
                }
            }
        }

        [Fact]
        public void ContinueComputesOnlyTheMissingEntriesAndWarnsOnChangedInputs()
        {
            using (FormHarness h = Window(end: 1))
            {
                Bin(h, "X", Sites, new[] { Dist(1, 1, 0), Dist(1, 0, 1), Dist(0, 1, 1) });
                Bin(h, "Y", Sites, new[] { Dist(1, 1, 0.3) });
                h.Type("comboBox2", "X"); h.Type("comboBox3", "Y");
                Run(h, "button5");
                string file = h.Dir + "mantel XY.txt";
                string first = File.ReadAllText(file);
                // The range is widened to 3, and button10 must keep the first result as an
                // untouched prefix.
                h.Get<NumericUpDown>("numericUpDown8").Value = 3;
                Run(h, "button10");
                Assert.StartsWith(first, File.ReadAllText(file));
                Assert.Equal(new[] { "1", "2", "3" }, Rows(h, "mantel XY.txt").Select(r => r[0]));
                Assert.Equal(2, h.Get<ListView>("listView2").Items.Count);

                // Combination 9 lies outside 1…3, so more entries are found than expected; after
                // the warning three rows are written again, giving 3 + 1 + 3 = 7 lines.
                File.AppendAllText(file, "9\t0\t1\t0\tX9:x\tY1:y\r\n");
                Run(h, "button10");
                Assert.Contains(h.Messages, m => m.StartsWith("Warning: Number of entrys that already calculated exceed expected!"));
                Assert.Equal(3, h.Get<ListView>("listView2").Items.Count);
                Assert.Equal(7, File.ReadAllLines(file).Length);
            }
        }

        [Fact]
        public void GraphicsDeviceRunsPartOfTheCombinations()
        {
            double[][,] xs = Enumerable.Range(1, 6).Select(k => Dist(k, 1, 0.5)).ToArray();
            using (FormHarness h = Window(threads: 1))
            {
                Assert.Equal("1: CPU stand-in device", h.Get<ToolStripComboBox>("toolStripComboBox1").Items[0]);
                Bin(h, "X", Sites, xs);
                Bin(h, "Y", Sites, new[] { Dist(1, 1, 1) });
                h.Type("comboBox2", "X"); h.Type("comboBox3", "Y");
                // Even with textBox11 set, all six rows must match Pearson.
                h.Type("textBox11", "1 1 0");
                Run(h, "button5");
                string[][] rows = Rows(h, "mantel XY.txt");
                Assert.Equal(6, rows.Length);
                for (int i = 0; i < 6; i++) Assert.Equal(Pearson(xs[i], Dist(1, 1, 1)), Col(rows[i], 1), 1e-9);

                // A device the stand-in does not have fails its combination, which is left out.
                h.Get<ToolStripComboBox>("toolStripComboBox1").Items[0] = "2: missing device";
                // A Yes answer is queued for the dialog this run raises.
                h.Answers.Enqueue(DialogResult.Yes);
                Run(h, "button5");
                Assert.Contains("Error: Unknown Error, try to restart the software. ", h.Messages);
                Assert.Equal(5, File.ReadAllLines(h.Dir + "mantel XY.txt").Length);
            }
        }

        [Fact]
        public void FilesNotCalculatedOrWithOtherSitesAreRefused()
        {
            using (FormHarness h = Window())
            {
                // X stores only the first of its two matrices, and W lists the sites in reverse.
                Bin(h, "X", Sites, new[] { Dist(1, 1, 0), Dist(1, 0, 1) }, 1);
                Bin(h, "Y", Sites, new[] { Dist(1, 1, 1) });
                Bin(h, "W", Sites.Reverse().ToArray(), new[] { Dist(1, 1, 1) });
                h.Type("comboBox2", "X"); h.Type("comboBox3", "Y");
                Run(h, "button5");
                h.Type("comboBox2", "Y"); h.Type("comboBox3", "W");
                Run(h, "button5");
                // Exactly these two messages in this order, and no mantel file is written.
                Assert.Equal(new[] { "Error: All matrices in 'X.bin' should be calculated first.",
                    "Error: All matrices in 'W.bin' should be calculated first, or the row/column header of the matrix is different from the X." }, h.Messages);
                Assert.Empty(Directory.GetFiles(h.Dir, "mantel*"));
            }
        }

        [Fact]
        public void BatchRunsEachLineAndReachesTheShutdownStandIn()
        {
            using (FormHarness h = Window())
            {
                // shutdown.exe is copied into the data folder, and its calls are read back from
                // shutdown.log there.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shutdown.exe"), h.Dir + "shutdown.exe");
                Bin(h, "X", Sites, new[] { Dist(1, 1, 0) });
                Bin(h, "Y", Sites, new[] { Dist(1, 1, 1) });
                Bin(h, "Z", Sites, new[] { Dist(1, 0, 0), Dist(0, 1, 0) });
                // "X,Y" is one pair; "X,Y,Z" uses Z as covariate, whose two matrices give two rows
                // in "mantel XY.Z.txt"; then come shutdown and hibernate.
                h.Type("textBox10", "X,Y\r\nX,Y,Z\r\nshutdown\r\nhibernate");
                h.Click("button20");
                // The test waits until isbatch is 2 and the log holds one "shutdown /s /t 30"
                // line.
                Assert.True(h.WaitFor(() => h.Get<int>("isbatch") == 2));
                Assert.True(h.WaitFor(() => File.Exists(h.Dir + "shutdown.log") && File.ReadAllLines(h.Dir + "shutdown.log").Length == 1));
                Assert.EndsWith("shutdown /s /t 30", File.ReadAllLines(h.Dir + "shutdown.log")[0]);
                Assert.Single(Rows(h, "mantel XY.txt"));
                Assert.Equal(2, Rows(h, "mantel XY.Z.txt").Length);
                // Calling the timer tick by hand moves on to the hibernate line, logged as
                // "shutdown /h".
                h.Call("timer2_Tick", null, null);
                Assert.True(h.WaitFor(() => File.ReadAllLines(h.Dir + "shutdown.log").Length == 2));
                Assert.EndsWith("shutdown /h", File.ReadAllLines(h.Dir + "shutdown.log")[1]);
            }
        }

        [Fact]
        public void BatchWaitsUntilEveryThreadHasStopped()
        {
            using (FormHarness h = new FormHarness())
            using (System.Threading.ManualResetEvent go = new System.Threading.ManualResetEvent(false))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shutdown.exe"), h.Dir + "shutdown.exe");
                System.Threading.Thread done = new System.Threading.Thread(() => { }), busy = new System.Threading.Thread(() => go.WaitOne());
                done.Start();
                done.Join();
                busy.Start();
                // One thread has finished and one is blocked on go, standing in the form's threads
                // field.
                h.Set("threads", new[] { done, busy });
                h.Type("textBox10", "shutdown");
                h.Set("isbatch", -1);
                h.Get<ToolStripProgressBar>("toolStripProgressBar1").Maximum = 2;
                h.Set("progress", 1);
                // With progress 1 of 2 and a live thread, the tick leaves isbatch at -1.
                h.Call("timer2_Tick", null, null);
                Assert.Equal(-1, h.Get<int>("isbatch"));
                go.Set();
                busy.Join();
                // Once the blocked thread is released and joined, the tick sets isbatch to 0 and
                // runs the shutdown line.
                h.Call("timer2_Tick", null, null);
                Assert.Equal(0, h.Get<int>("isbatch"));
                Assert.True(h.WaitFor(() => File.Exists(h.Dir + "shutdown.log")));
            }
        }

        [Fact]
        public void BatchLandscapeLineRunsTheLandscapeRange()
        {
            // The landscape tab filled as the landscape tests fill it (two weight combinations).
            MethodInfo setup = typeof(LandscapeTests).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Static);
            // MethodInfo.Invoke needs a value for every parameter, so the defaults are repeated:
            // weights [0,2], 4 neighbours, range 1…100, default layers.
            using (FormHarness h = (FormHarness)setup.Invoke(null, new object[] { "[0,2]", 0, 1, 100, null }))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shutdown.exe"), h.Dir + "shutdown.exe");
                h.Type("textBox10", "landscape\r\nshutdown");
                h.Click("button20");
                Assert.True(h.WaitFor(() => File.Exists(h.Dir + "shutdown.log")));
                // The "landscape" batch line has computed both combinations by the time shutdown
                // runs.
                Assert.Equal(new[] { "Y", "Y" }, h.Get<ListView>("listViewDouble1").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            }
        }

        /// <summary>Runs Form1's mantel (the native library) on the arrays; returns r, p, r2.</summary>
        static double[] Mantel(FormHarness h, double[,] x, double[,] y, double[][,] z, double[,] a = null, int[] groups = null,
            int min = 99, int max = 999, int step = 100)
        {
            // Null arrays become IntPtr.Zero; all others go through the form's At.
            Func<Array, object> at = m => m == null ? IntPtr.Zero : h.Call("At", m);
            object[] args = new object[21];
            args[0] = at(x); args[1] = at(y);
            // Ten covariate slots; those beyond z's length stay null.
            for (int i = 0; i < 10; i++) args[2 + i] = at(i < z.Length ? z[i] : null);
            // Slots 12–14 are not set here but read back from the array after the call as r, p and
            // r².
            args[15] = min; args[16] = max; args[17] = step; args[18] = 8; args[19] = at(a); args[20] = at(groups);
            h.Call("mantel", args);
            return new[] { (double)args[12], (double)args[13], (double)args[14] };
        }

        [Fact]
        public void PartialMantelWithOneAndSeveralCovariates()
        {
            double[,] x = Dist(1, 1, 0), y = Dist(1, 0.5, 1), z = Dist(0, 1, 1, 2), w = Dist(1, 0, 0, 3);
            using (FormHarness h = Window())
            {
                double rxy = Pearson(x, y), rxz = Pearson(x, z), ryz = Pearson(y, z);
                double[] one = Mantel(h, x, y, new[] { z });
                Assert.Equal(Partial(rxy, rxz, ryz), one[0], 1e-9);
                // Expected r² is the squared multiple correlation of y on x and z.
                Assert.Equal((rxy * rxy + ryz * ryz - 2 * rxy * ryz * rxz) / (1 - rxz * rxz), one[2], 1e-9);

                // Second order from first-order partials; a null covariate slot between them is skipped.
                double rxw = Pearson(x, w), ryw = Pearson(y, w), rzw = Pearson(z, w);
                double rxyz = Partial(rxy, rxz, ryz), rxwz = Partial(rxw, rxz, rzw), rywz = Partial(ryw, ryz, rzw);
                double rxyzw = Partial(rxyz, rxwz, rywz);
                double[] two = Mantel(h, x, y, new[] { z, null, w });
                Assert.Equal(rxyzw, two[0], 1e-9);
                // Expected r² is 1 − (1 − r²yz)(1 − r²yw·z)(1 − r²xy·zw), the squared multiple
                // correlation of y on z, w and x.
                Assert.Equal(1 - (1 - ryz * ryz) * (1 - rywz * rywz) * (1 - rxyzw * rxyzw), two[2], 1e-9);
            }
        }

        [Fact]
        public void AMaskLeavesOutItsZeroPairs()
        {
            double[,] x = Dist(1, 1, 0), y = Dist(1, 0.5, 1), a = new double[8, 8];
            // The mask is 0 where i + j is divisible by 3, such as pairs (0,3), (1,2) and (2,4).
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 8; j++) a[i, j] = (i + j) % 3 == 0 ? 0 : 1;
            using (FormHarness h = Window())
            {
                // An empty covariate array leaves all ten slots null.
                double[] r = Mantel(h, x, y, new double[0][,], a);
                Assert.Equal(Pearson(x, y, a), r[0], 1e-9);
                // The masked r must also differ from the unmasked one at 3 decimals, which shows
                // the mask is applied.
                Assert.NotEqual(Pearson(x, y), r[0], 3);
            }
        }

        [Fact]
        public void GroupSizesRestrictPermutationsToTheirBlocks()
        {
            // y only tells the blocks 3, 3, 2 apart, so permuting inside them leaves it unchanged.
            double[,] y = new double[8, 8], x = Dist(0.1, 0.1, 0.1);
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 8; j++) { y[i, j] = Math.Min(i / 3, 2) == Math.Min(j / 3, 2) ? 1 : 2; x[i, j] += y[i, j]; }
            using (FormHarness h = Window())
            {
                Bin(h, "X", Sites, new[] { x });
                Bin(h, "Y", Sites, new[] { y });
                h.Type("comboBox2", "X"); h.Type("comboBox3", "Y");
                // "3 3" gives blocks of 3 and 3, and the remaining 2 sites form a third block, as
                // the file name "(3,3,2)" shows.
                h.Type("textBox12", "3 3");
                Run(h, "button5");
                // No permutation inside the blocks changes r, so p is exactly 1.
                Assert.Equal(1, Col(Rows(h, "mantel XY.(3,3,2).txt")[0], 2), 1e-12);
                h.Type("textBox12", "");
                Run(h, "button5");
                // Without blocks the permutations mix the sites, and p falls to 0.05 or below.
                Assert.InRange(Col(Rows(h, "mantel XY.txt")[0], 2), 0, 0.05);
            }
        }

        [Fact]
        public void PermutationsGrowByStepUpToMaxOnlyWhilePIsSmall()
        {
            double[,] x = Dist(1, 1, 0), y = Dist(1, 1, 0.05), far = Dist(0, 0, 1);
            using (FormHarness h = Window())
            {
                // 96, 196, then capped at 250: a tiny p counts in 251ths.
                double p = Mantel(h, x, y, new double[0][,], min: 96, max: 250, step: 100)[1];
                Assert.True(p < 0.05);
                // Scaling p by 251 must give a whole number; a p of 5/251, for example, gives
                // exactly 5.
                Assert.Equal(Math.Round(p * 251), p * 251, 1e-6);
                // A large p needs no precision: it stays in 97ths.
                p = Mantel(h, x, far, new double[0][,], min: 96, max: 250, step: 100)[1];
                Assert.InRange(p, 0.05, 0.99);
                // The same check in 97ths: with 96 permutations the count never grew.
                Assert.Equal(Math.Round(p * 97), p * 97, 1e-6);
            }
        }
    }
}
