/*
 * Drives the landscape tab of the form from end to end. Each test writes small GeoTIFF rasters
 * with gdal_translate, types layer blocks and tab-separated sites into the form, sets its numeric
 * fields, clicks a button and waits for the tab control to be enabled again. Results are read
 * straight from L.bin: a header with the site count n and the offset where records start, then one
 * record per weight combination made of a written flag and an n×n matrix of doubles. The list view
 * rows, the path images and the messages the harness collects are checked as well, against
 * distances that follow from the wall layout.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// The landscape tab on 3×5 rasters: left 0…right 4, top 2…bottom 0, so site (lon, lat) sits on
    /// column lon, row 2 - lat. Layer "a" is 1 everywhere but a wall of 9 on row 1, columns 1…3;
    /// sites p1 (0, 1) and p2 (4, 1) face each other across the wall. A step costs the mean of its
    /// two cells times its length, so:
    /// - 4 neighbours, surface a: round the wall 6 steps of 1 = 6 (through it 5+9+9+5 = 28);
    /// - surface a + 2 (layer "b" of ones with weight 2): 6 steps of 3 = 18;
    /// - 8 neighbours: 2 diagonals and 2 straight steps, 2 + 2√2 on a, 6 + 6√2 on a + 2.
    /// </summary>
    public class LandscapeTests
    {
        /// <summary>
        /// Both rasters are 5 columns by 3 rows, given top row first, so the middle line of Wall is
        /// raster row 1, where its three 9s sit.
        /// </summary>
        const string Wall = "1 1 1 1 1\n1 9 9 9 1\n1 1 1 1 1", Ones = "1 1 1 1 1\n1 1 1 1 1\n1 1 1 1 1";
        /// <summary>
        /// Each line holds a name, x and y separated by tabs, and the lines are joined by CRLF;
        /// with the grid anchored at 0 and cells of size 1, p1 lands on column 0 and p2 on column 4
        /// of the middle row.
        /// </summary>
        const string Sites = "p1\t0\t1\r\np2\t4\t1";

        /// <summary>Writes name.tif (Float32 GeoTIFF) in the data folder from rows of numbers.</summary>
        static void Tif(FormHarness h, string name, string rows)
        {
            // The grid size is read off the text itself: columns from the space-separated values
            // of the first row, rows from the line count, so Wall gives ncols 5 and nrows 3.
            string[] r = rows.Split('\n');
            // An ESRI ASCII grid with its lower-left corner at (0, 0) and a cell size of 1 is
            // written first, so it covers x 0…5 and y 0…3.
            File.WriteAllText(h.Dir + name + ".asc", "ncols " + r[0].Split(' ').Length + "\nnrows " + r.Length + "\nxllcorner 0\nyllcorner 0\ncellsize 1\n" + rows + "\n");
            // gdal_translate has to be found on the path; it runs in the data folder so the bare
            // .asc and .tif names resolve there, and -ot Float32 stores the values as 4-byte
            // floats.
            Process p = Process.Start(new ProcessStartInfo("gdal_translate", "-q -of GTiff -ot Float32 " + name + ".asc " + name + ".tif") { WorkingDirectory = h.Dir, UseShellExecute = false });
            p.WaitForExit();
            // A failed conversion stops the test here, instead of surfacing later as a missing or
            // unreadable raster.
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>A layer block as typed in textBox5: every line but the last ends with ",".</summary>
        static string Layer(string type, params string[] pars)
        {
            // Layer("Linear", "file=a.tif", "weight=[1]") gives
            // "Linear(\r\nfile=a.tif,\r\nweight=[1]);".
            return type + "(\r\n" + string.Join(",\r\n", pars) + ");";
        }

        /// <summary>Layers a (weight 1) and b (the given weights), identity-linear, the sites above.</summary>
        static FormHarness Setup(string bweights = "[0,2]", int neighbours = 0, int from = 1, int to = 100, string layers = null)
        {
            // Every call starts a new harness and writes a and b into its folder; layer a always
            // weighs 1, and each weight listed for b adds one combination.
            FormHarness h = new FormHarness();
            Tif(h, "a", Wall);
            Tif(h, "b", Ones);
            // The two blocks are joined by a single CRLF, with none after the last one.
            h.Type("textBox5", layers ?? Layer("Linear", "file=a.tif", "weight=[1]", "resistence=[0:0,10:10]", "xrange=[0,100]") + "\r\n"
                + Layer("Linear", "file=b.tif", "weight=" + bweights, "resistence=[0:0,10:10]", "xrange=[0,100]"));
            h.Type("textBox7", Sites);
            // numericUpDown14 and numericUpDown13 take `from` and `to`, the 1-based range of
            // combinations to compute; numericUpDown9 to numericUpDown12 start at 0, and the
            // margin test raises them.
            foreach (var v in new[] { Tuple.Create("numericUpDown2", 2m), Tuple.Create("numericUpDown3", 0m), Tuple.Create("numericUpDown5", 0m),
                Tuple.Create("numericUpDown4", 4m), Tuple.Create("numericUpDown9", 0m), Tuple.Create("numericUpDown10", 0m), Tuple.Create("numericUpDown11", 0m),
                Tuple.Create("numericUpDown12", 0m), Tuple.Create("numericUpDown14", (decimal)from), Tuple.Create("numericUpDown13", (decimal)to), Tuple.Create("numericUpDown1", 3m) })
                h.Get<NumericUpDown>(v.Item1).Value = v.Item2;
            // Index 0 steps to 4 neighbours and index 1 to 8, as the expected distances in the
            // tests show.
            h.Get<ComboBox>("comboBox15").SelectedIndex = neighbours;
            h.Pump();
            return h;
        }

        /// <summary>
        /// The tests treat the tab control being enabled again as the end of a run; if WaitFor
        /// returns false, the test fails.
        /// </summary>
        static void Run(FormHarness h, string button)
        {
            h.Click(button);
            Assert.True(h.WaitFor(() => h.Get<TabControl>("tabControl1").Enabled));
        }

        /// <summary>Distance p1–p2 of slot k, or NaN when the slot is not written.</summary>
        static double Slot(FormHarness h, int k, string file = "L.bin")
        {
            using (BinaryReader br = new BinaryReader(File.OpenRead(h.Dir + file)))
            {
                br.ReadInt32();
                // The first int is skipped, then n and metaend are read. Each record is one flag
                // byte plus n·n doubles, so with two sites a record is 2·2·8 + 1 = 33 bytes and
                // slot 1 starts at metaend + 33.
                int n = br.ReadInt32(), metaend = br.ReadInt32();
                br.BaseStream.Position = metaend + (n * n * 8 + 1) * k;
                // A false flag marks a combination that was not computed;
                // RunRangeAndPreviewReuseLBin relies on this for slot 0.
                if (!br.ReadBoolean()) return double.NaN;
                // Entry (0,0) is skipped, then (0,1) and (1,0) are read in row-major order and
                // must be equal, which checks the one pair for symmetry.
                br.ReadDouble();
                double d = br.ReadDouble();
                Assert.Equal(d, br.ReadDouble());
                return d;
            }
        }

        static byte[] Expand(FormHarness h, int k, string file = "L.bin")
        {
            // The tests get null here for a removed slot; with k = -1 they get a block that starts
            // with the raster's column and row counts, followed by every layer's transformed
            // values as floats.
            return (byte[])h.Call("ReadMatrixExpand", k, file);
        }

        /// <summary>
        /// Subitem 1 holds Y or N and subitem 2 holds the weight combination, as the tests read
        /// them.
        /// </summary>
        static ListViewItem Row(FormHarness h, int k) { return h.Get<ListView>("listViewDouble1").Items[k]; }

        static void Select(FormHarness h, int k)
        {
            ListView l = h.Get<ListView>("listViewDouble1");
            // The selection is cleared first, so picking the same row again still counts as a
            // change; k = -1 leaves nothing selected.
            l.SelectedItems.Clear();
            if (k >= 0) l.Items[k].Selected = true;
            h.Pump();
        }

        /// <summary>Cells of path.png painted red (path cells other than the sites).</summary>
        static int RedCells(FormHarness h)
        {
            using (Bitmap b = new Bitmap(h.Dir + "path.png"))
            {
                // s is the number of pixels per cell, taken as the width over the 5 raster
                // columns. Stepping by s from s/2 samples the centre pixel of each cell: a
                // 250-pixel-wide image gives s = 50 and x = 25, 75 … 225. Only exact Color.Red is
                // counted.
                int red = 0, s = b.Width / 5;
                for (int x = s / 2; x < b.Width; x += s)
                    for (int y = s / 2; y < b.Height; y += s)
                        if (b.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) red++;
                return red;
            }
        }

        [Fact]
        public void CompileWritesEveryCombinationOnSeveralThreads()
        {
            // The weights are typed out of order and come back as rows sorted 0…3. Layer b adds
            // the weight k to every cell, so each of the 6 steps costs 1 + k; k = 3 gives 24.
            using (FormHarness h = Setup("[3,0,2,1]"))
            {
                Run(h, "button4");
                Assert.Empty(h.Messages);
                ToolStripProgressBar bar = h.Get<ToolStripProgressBar>("toolStripProgressBar1");
                // One step of the bar per combination, and Value equal to Maximum means all four
                // were done.
                Assert.Equal(4, bar.Maximum);
                Assert.Equal(bar.Maximum, bar.Value);
                // Weights sorted: combinations "1,0" … "1,3"; round the wall 6 steps of 1 + w.
                for (int k = 0; k < 4; k++)
                {
                    Assert.Equal("1," + k, Row(h, k).SubItems[2].Text);
                    Assert.Equal("Y", Row(h, k).SubItems[1].Text);
                    Assert.Equal(6 + 6 * k, Slot(h, k), 4);
                    Assert.NotNull(Expand(h, k));
                }
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        [Fact]
        public void EachLayerTypeTransformsItsRaster()
        {
            // Every raster repeats this row three times, so each layer's block is its expected
            // five values three times over.
            const string Row = "0 10 20 30 90";
            using (FormHarness h = Setup(layers:
                Layer("Linear", "file=lin.tif", "weight=[1]", "resistence=[10:5,0:1,20:5]", "xrange=[30,0]") + "\r\n"
                + Layer("Gaussian", "file=gau.tif", "weight=[1]", "coef=2", "constant=1", "resistence=[10:0.5,30:0.5]", "xrange=[0,50]") + "\r\n"
                + Layer("Triangular", "file=sin.tif", "weight=[1]", "coef=2", "constant=1", "function=sin", "xrange=[0,100]") + "\r\n"
                + Layer("Triangular", "file=cos.tif", "weight=[1]", "coef=1", "constant=0", "function=cos", "xrange=[0,100]")))
            {
                // The rasters are written after Setup typed the layers, since they only have to
                // exist when button4 is clicked.
                foreach (string f in new[] { "lin", "gau", "sin", "cos" }) Tif(h, f, Row + "\n" + Row + "\n" + Row);
                Run(h, "button4");
                Assert.Empty(h.Messages);
                // The block holds 5 columns and 3 rows, then 15 floats per layer.
                BinaryReader br = new BinaryReader(new MemoryStream(Expand(h, -1)));
                Assert.Equal(5, br.ReadInt32());
                Assert.Equal(3, br.ReadInt32());
                // r is 10° in radians, so the Triangular layers read raster values as degrees: x =
                // 30 gives 1 + 2·sin 30° = 2 for sin, x = 90 gives 3, and cos 90° gives 0.
                double r = Math.PI / 18;
                // The layers come back in the alphabetical order of their names (cos, gau, lin,
                // sin), not in the order they were typed.
                double[][] want = {
                    new[] { 1, Math.Cos(r), Math.Cos(2 * r), Math.Cos(3 * r), 0 },     // cos
                    new[] { 1.125, 2, 3, 2, 0 },                                        // gau: 1 + 2·exp(-(x-20)²·ln2/100)
                    new[] { 1.0, 5, 5, 5, 0 },                                           // lin: 30 extends the last segment
                    new[] { 1, 1 + 2 * Math.Sin(r), 1 + 2 * Math.Sin(2 * r), 2, 3 } };  // sin
                // All raster rows are alike, so i % 5 picks the column; floats are compared to 4
                // decimals.
                foreach (double[] w in want)
                    for (int i = 0; i < 15; i++) Assert.Equal(w[i % 5], br.ReadSingle(), 4);
            }
        }

        [Fact]
        public void OneLayerIsEnough()
        {
            // A single Linear layer with one weight gives one combination, and the detour around
            // the wall costs 6.
            using (FormHarness h = Setup(layers: Layer("Linear", "file=a.tif", "weight=[1]", "resistence=[0:0,10:10]", "xrange=[0,100]")))
            {
                Run(h, "button4");
                Assert.Empty(h.Messages);
                Assert.Single(h.Get<ListView>("listViewDouble1").Items);
                Assert.Equal(6, Slot(h, 0), 4);
            }
        }

        [Fact]
        public void LineBreakAfterTheLastLayerIsNoLayer()
        {
            using (FormHarness h = Setup())
            {
                // The trailing CRLF must not create an empty third layer, so the two rows still
                // hold 6 and 18.
                h.Type("textBox5", h.Get<TextBox>("textBox5").Text + "\r\n");
                Run(h, "button4");
                Assert.Empty(h.Messages);
                Assert.Equal(2, h.Get<ListView>("listViewDouble1").Items.Count);
                Assert.Equal(6, Slot(h, 0), 4);
                Assert.Equal(18, Slot(h, 1), 4);
            }
        }

        [Fact]
        public void ShorterRecompileAfterSelectingAHigherRowComputesItsMatrices()
        {
            using (FormHarness h = Setup("[3,0,2,1]"))
            {
                Run(h, "button4");
                // Row 3 is selected before recompiling with only two weights, so the selection
                // points past the new list; both remaining slots must still be computed.
                Select(h, 3);
                h.Type("textBox5", h.Get<TextBox>("textBox5").Text.Replace("[3,0,2,1]", "[0,2]"));
                Run(h, "button4");
                Assert.Equal(2, h.Get<ListView>("listViewDouble1").Items.Count);
                Assert.Equal(6, Slot(h, 0), 4);
                Assert.Equal(18, Slot(h, 1), 4);
            }
        }

        [Fact]
        public void RunRangeAndPreviewReuseLBin()
        {
            // Only combination 2 runs, filling slot 1 and leaving slot 0 unflagged.
            using (FormHarness h = Setup(from: 2, to: 2))
            {
                Run(h, "button4");
                Assert.True(double.IsNaN(Slot(h, 0)));
                Assert.Equal(18, Slot(h, 1), 4);
                h.Get<NumericUpDown>("numericUpDown14").Value = 1;
                h.Get<NumericUpDown>("numericUpDown13").Value = 1;
                // button6 with the range 1…1 fills slot 0 in the same L.bin and keeps slot 1.
                Run(h, "button6");
                Assert.Equal(6, Slot(h, 0), 4);
                Assert.Equal(18, Slot(h, 1), 4);
                // Preview recomputes the selected matrix alone, here with 8 neighbours.
                h.Get<ComboBox>("comboBox15").SelectedIndex = 1;
                Select(h, 0);
                Run(h, "button11");
                Assert.Equal(2, h.Get<ToolStripProgressBar>("toolStripProgressBar1").Maximum);
                // Only slot 0 changes, to the 8-neighbour value on a; slot 1 keeps 18 from 4
                // neighbours.
                Assert.Equal(2 + 2 * Math.Sqrt(2), Slot(h, 0), 4);
                Assert.Equal(18, Slot(h, 1), 4);
            }
        }

        [Fact]
        public void SelectingARowDrawsItsPathsAndTheNeighbourhoodRedrawsThem()
        {
            using (FormHarness h = Setup())
            {
                Run(h, "button4");
                Select(h, 0);
                // Selecting a row shows an image and writes cost.png next to path.png.
                Assert.NotNull(h.Get<PictureBox>("pictureBox1").Image);
                Assert.True(File.Exists(h.Dir + "cost.png"));
                // 4 neighbours: 7 cells round the wall, 5 of them between the sites.
                Assert.Equal(5, RedCells(h));
                // Changing the neighbourhood without a new run redraws path.png: the diagonal
                // route leaves 3 cells between the sites.
                h.Get<ComboBox>("comboBox15").SelectedIndex = 1;
                h.Pump();
                Assert.Equal(3, RedCells(h));
                // The record stays as computed.
                Assert.Equal(6, Slot(h, 0), 4);
            }
        }

        [Fact]
        public void RemovedMatrixTurnsNAndIsNotDrawn()
        {
            using (FormHarness h = Setup())
            {
                Run(h, "button4");
                Select(h, 1);
                // button17 acts on the selected row 1.
                h.Click("button17");
                Assert.Equal("N", Row(h, 1).SubItems[1].Text);
                // Only the removed slot reads as null; slot 0 is untouched.
                Assert.Null(Expand(h, 1));
                Assert.NotNull(Expand(h, 0));
                // Deselecting and reselecting makes the selection change again, after which
                // nothing is drawn for the removed row and no path.png exists.
                Select(h, -1);
                Select(h, 1);
                Assert.Null(h.Get<PictureBox>("pictureBox1").Image);
                Assert.False(File.Exists(h.Dir + "path.png"));
            }
        }

        /// <summary>Clicks button9 and picks the files in its dialog.</summary>
        static void Merge(FormHarness h, params string[] files)
        {
            // The files are chosen before the click, so the dialog that button9 opens returns
            // them.
            h.ChooseFiles("openFileDialog1", files);
            h.Click("button9");
        }

        [Fact]
        public void MergeJoinsFilesComputedInParts()
        {
            using (FormHarness h = Setup(from: 1, to: 1))
            {
                Run(h, "button4");
                // After the range 1…1 run, part1 holds slot 0; the 2…2 run that follows provides
                // slot 1 as part2.
                File.Copy(h.Dir + "L.bin", h.Dir + "part1.bin");
                h.Get<NumericUpDown>("numericUpDown14").Value = 2;
                h.Get<NumericUpDown>("numericUpDown13").Value = 2;
                Run(h, "button4");
                File.Move(h.Dir + "L.bin", h.Dir + "part2.bin");
                // The files are given in reverse order, yet the merged slots follow the
                // combination order.
                Merge(h, "part2.bin", "part1.bin");
                Assert.Contains("Done: Merged file saved in 'merged.bin'", h.Messages);
                Assert.Equal(6, Slot(h, 0, "merged.bin"), 4);
                Assert.Equal(18, Slot(h, 1, "merged.bin"), 4);
                // k = -1 compares the raster block, slot 0 comes from part1 and slot 1 from part2.
                foreach (int k in new[] { -1, 0, 1 }) Assert.Equal(Expand(h, k, "part" + (k == 1 ? 2 : 1) + ".bin"), Expand(h, k, "merged.bin"));
            }
        }

        [Fact]
        public void MergeRefusesFilesOfAnotherLayout()
        {
            using (FormHarness h = Setup(from: 1, to: 1))
            {
                Run(h, "button4");
                File.Move(h.Dir + "L.bin", h.Dir + "part1.bin");
                // A third site changes n, so part2 has a different record size from part1.
                h.Type("textBox7", Sites + "\r\np3\t2\t2");
                Run(h, "button4");
                File.Move(h.Dir + "L.bin", h.Dir + "part2.bin");
                Merge(h, "part1.bin", "part2.bin");
                Assert.Contains("Error: Format mismatch!", h.Messages);
                Assert.False(File.Exists(h.Dir + "merged.bin"));
                // After button1 is clicked, merging part1 with D.bin is refused with the second
                // message.
                h.Click("button1");
                Merge(h, "part1.bin", "D.bin");
                Assert.Contains("Error: Format mismatch, maybe not a landscape matrix!", h.Messages);
            }
        }

        /// <summary>
        /// The cases are: a missing file, a 2×2 raster against the 5×3 first one, a text file named
        /// .tif, a parameter line without its trailing comma, a repeated parameter, a negative
        /// weight, a site at x = 5 outside columns 0…4, a single site, and spaces instead of tabs
        /// in a site line.
        /// </summary>
        [Theory]
        [InlineData("file=zz.tif,|weight=[1]", Sites, "Error: File 'zz.tif' not found.")]
        [InlineData("file=c.tif,|weight=[1]", Sites, "Error: Dimension of file 'c.tif' does not equal to the first image.")]
        [InlineData("file=bad.tif,|weight=[1]", Sites, "Error: File 'bad.tif' could not be read as a raster image.")]
        [InlineData("file=b.tif,|weight=[1]|xrange=[0,1]", Sites, "Error: Error reading parameters 'weight=[1]', number of ',' should be one.")]
        [InlineData("file=b.tif,|weight=[1],|weight=[2]", Sites, "Error: Duplicate parameters 'weight' found.")]
        [InlineData("file=b.tif,|weight=[-1,1]", Sites, "Error: Weight should be non-negative.")]
        [InlineData("file=b.tif,|weight=[1]", "p1\t0\t1\r\np2\t5\t1", "Error: Sampling location out of range.")]
        [InlineData("file=b.tif,|weight=[1]", "p1\t0\t1", "Error: There should be at least two populations or individuals. ")]
        [InlineData("file=b.tif,|weight=[1]", "p1 0 1\r\np2 4 1", "Error: Line 'p1 0 1' should hold a name, x and y.")]
        public void InputErrorsAreRefused(string lines, string sites, string message)
        {
            // "|" breaks the lines of the second layer, a linear one.
            using (FormHarness h = Setup(layers: Layer("Linear", "file=a.tif", "weight=[1]", "resistence=[0:0,10:10]", "xrange=[0,100]")
                + "\r\nLinear(\r\nresistence=[0:0,10:10],\r\n" + lines.Replace("|", "\r\n") + ");"))
            {
                // c.tif and bad.tif are written for every case; they are only read where the layer
                // names them.
                Tif(h, "c", "1 1\n1 1");
                File.WriteAllText(h.Dir + "bad.tif", "not a raster");
                h.Type("textBox7", sites);
                // Click is used rather than Run because the message is checked at once; afterwards
                // the tabs must be enabled again and no L.bin may exist.
                h.Click("button4");
                Assert.Contains(message, h.Messages);
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
                Assert.False(File.Exists(h.Dir + "L.bin"));
            }
        }

        [Fact]
        public void MissingParameterOfTheTypeIsRefused()
        {
            using (FormHarness h = Setup(layers: Layer("Linear", "file=a.tif", "weight=[1]", "resistence=[0:0,10:10]", "xrange=[0,100]") + "\r\n"
                + Layer("Gaussian", "file=b.tif", "weight=[1]", "constant=1", "resistence=[10:0.5,30:0.5]", "xrange=[0,100]")))
            {
                h.Click("button4");
                // The Gaussian block lacks coef, and the feature is named after its file, b.
                Assert.Contains("Error: Parameter 'coef' not found in landscape feature 'b'.", h.Messages);
                Assert.False(File.Exists(h.Dir + "L.bin"));
            }
        }

        [Fact]
        public void MarginsNarrowTheWindowButKeepEverySite()
        {
            // Eight neighbours and only the first combination; with one row left, no diagonal step
            // fits, and 28 is the straight route through the wall.
            using (FormHarness h = Setup(neighbours: 1, to: 1))
            {
                // Each margin cuts half a side: rows 1…1 are left, columns are widened back to 0…4
                // for the sites, so the only way is through the wall.
                foreach (string n in new[] { "numericUpDown9", "numericUpDown10", "numericUpDown11", "numericUpDown12" })
                    h.Get<NumericUpDown>(n).Value = 0.5m;
                Run(h, "button4");
                Assert.Equal(28, Slot(h, 0), 4);
            }
        }

        [Fact]
        public void EightNeighboursTakeDiagonalSteps()
        {
            using (FormHarness h = Setup(neighbours: 1))
            {
                Run(h, "button4");
                Assert.Equal(2 + 2 * Math.Sqrt(2), Slot(h, 0), 4);
                // Slot 1 takes the same route on a + 2, where every cell costs 3: 6 + 6√2.
                Assert.Equal(6 + 6 * Math.Sqrt(2), Slot(h, 1), 4);
            }
        }
    }
}
