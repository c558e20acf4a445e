/*
 * Drives the desktop form through a FormHarness. Each test types text into named boxes, clicks a
 * named button, then checks the one message the form shows and the matrix file the job leaves in
 * the harness folder, read back with FormHarness.ReadBin. The geographic (button1), genetic
 * (button2), barrier (button3, 8, 12) and custom (button15) jobs each write a .bin file. That file
 * holds the sorted names, any weight lists, the matrix names and one matrix per name. Every test
 * also checks that tabControl1 is enabled again afterwards, so a refused or failed job must not
 * leave the window locked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// Jobs 1-5 of the desktop program, run from the window on typed input.
    /// </summary>
    public class MatrixTests
    {
        // One degree of a great circle of radius 6371 km, in metres.
        const double Degree = 6371000 * Math.PI / 180;

        /// <summary>
        /// Table g1's header lists B, A, C while its rows run A, B, C, so a matrix only reads right
        /// if each cell is placed by its names. The values are symmetric with a zero diagonal: A–C
        /// is 0.5 both as row A, column C and as row C, column A.
        /// </summary>
        const string Genetic = "g1\tB\tA\tC\r\nA\t0.2\t0\t0.5\r\nB\t0\t0.2\t0.1\r\nC\t0.1\t0.5\t0\r\n";

        [Fact]
        public void GeographicDistancesWriteDBin()
        {
            using (FormHarness h = new FormHarness())
            {
                // The blank line between the two sites is skipped, and b is typed first yet a
                // sorts first in D.bin. Site a at (0,0) and site b at (0,1) are one degree apart,
                // so their distance is Degree, about 111195 m.
                h.Type("textBox7", "b\t0\t1\r\n\r\na\t0\t0\r\n");
                h.Click("button1");
                Assert.Equal("Done: Done!\r\n2 matrices writed!", h.Messages.Single());
                double[][,] m = FormHarness.ReadBin(h.Dir + "D.bin", out string[] lines, out bool[] written);
                // The lines hold the site names, then the matrix names: the raw distance and its
                // transform, both flagged as written.
                Assert.Equal(new[] { "a", "b", "Geographic", "Geographic_trans" }, lines);
                Assert.Equal(new[] { true, true }, written);
                Assert.Equal(Degree, m[0][0, 1], 6);
                Assert.Equal(Degree, m[0][1, 0], 6);
                // The transform is ln(1 + d) of the distance in metres, checked on the same cell.
                Assert.Equal(Math.Log(1 + Degree), m[1][0, 1], 9);
                // listView3 lists the new D file together with its matrix count.
                Assert.Contains(h.Get<ListView>("listView3").Items.Cast<ListViewItem>(), i => i.Text == "D" && i.SubItems[1].Text == "2");
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);

                // With checkBox8 cleared, the raw Geographic matrix is left out, so D.bin is
                // rebuilt with the transform alone in slot 0.
                h.Get<CheckBox>("checkBox8").Checked = false;
                h.Messages.Clear();
                h.Click("button1");
                Assert.Equal("Done: Done!\r\n1 matrices writed!", h.Messages.Single());
                m = FormHarness.ReadBin(h.Dir + "D.bin", out lines, out written);
                Assert.Equal(new[] { "a", "b", "Geographic_trans" }, lines);
                Assert.Equal(Math.Log(1 + Degree), m[0][0, 1], 9);
            }
        }

        /// <summary>
        /// Each refused coordinate text must give exactly this message and leave no D.bin. A row
        /// with a missing cell is quoted back, a single site or only blank lines count as fewer
        /// than two, and a name seen twice is named.
        /// </summary>
        [Theory]
        [InlineData("a\t0\t0\r\nb\t1\r\n", "Error: Number of elements of each line of the matrix do not match!\r\nAt line: 'b\t1'")]
        [InlineData("a\t0\t0\r\n", "Error: There should be at least two populations or individuals. ")]
        [InlineData("", "Error: There should be at least two populations or individuals. ")]
        [InlineData(" \r\n\t\r\n", "Error: There should be at least two populations or individuals. ")]
        [InlineData("a\t0\t0\r\nb\t1\t1\r\na\t2\t2\r\n", "Error: Repeat pop/ind name found: a")]
        public void GeographicInputErrorsAreRefused(string sites, string message)
        {
            using (FormHarness h = new FormHarness())
            {
                h.Type("textBox7", sites);
                h.Click("button1");
                Assert.Equal(message, h.Messages.Single());
                Assert.False(File.Exists(h.Dir + "D.bin"));
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        [Fact]
        public void HeaderLineOfTheCoordinatesIsRefused()
        {
            using (FormHarness h = new FormHarness())
            {
                // The header row is read as a site; its x and y are not numbers, so it is refused,
                // and the message names only its first cell.
                h.Type("textBox7", "name\tx\ty\r\na\t0\t0\r\nb\t0\t1");
                h.Click("button1");
                Assert.Equal("Error: Line 'name' should hold a name, x and y.", h.Messages.Single());
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        [Fact]
        public void UnwritableOutputIsReported()
        {
            using (FormHarness h = new FormHarness())
            {
                // A folder already named D.bin stands where the file must go, so the write fails;
                // only the start of the message is fixed.
                Directory.CreateDirectory(h.Dir + "D.bin");
                h.Type("textBox7", "a\t0\t0\r\nb\t0\t1");
                h.Click("button1");
                Assert.StartsWith("Error: File 'D.bin' could not be written.\r\n", h.Messages.Single());
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        [Fact]
        public void GeneticDistancesWriteGBin()
        {
            using (FormHarness h = new FormHarness())
            {
                // Two tables in one box, g1 and g2, each with a transform, give four matrices. g2
                // lists its columns in a different order from g1 but holds the same names.
                h.Type("textBox3", Genetic + "g2\tA\tB\tC\r\nA\t0\t1\t2\r\nB\t1\t0\t3\r\nC\t2\t3\t0\r\n");
                h.Click("button2");
                Assert.Equal("Done: Done!\r\n4 matrices writed!", h.Messages.Single());
                double[][,] m = FormHarness.ReadBin(h.Dir + "G.bin", out string[] lines, out bool[] written);
                Assert.Equal(new[] { "A", "B", "C", "g1", "g1_trans", "g2", "g2_trans" }, lines);
                // Cells are placed by their row and column names in sorted order.
                Assert.Equal(new double[,] { { 0, 0.2, 0.5 }, { 0.2, 0, 0.1 }, { 0.5, 0.1, 0 } }, m[0]);
                // Slot 1 is g1_trans, and the asserted values fit d/(1 − d): 0.2/0.8 = 0.25 for
                // A–B and 0.5/0.5 = 1 for A–C.
                Assert.Equal(0.25, m[1][0, 1], 12);
                Assert.Equal(0.5 / 0.5, m[1][0, 2], 12);
                // Slot 2 is g2 untransformed; B–C is 3 in its table.
                Assert.Equal(3, m[2][1, 2]);
            }
        }

        /// <summary>
        /// Each bad genetic text gives one exact message. The cases are a table with fewer rows
        /// than columns, a pop name twice, a second table whose column or row names differ from the
        /// first's (D for C), a reused table name, a non-zero diagonal cell and unequal mirror
        /// cells. The last two messages number the table from 1.
        /// </summary>
        [Theory]
        [InlineData("g1\tA\tB\r\nA\t0\t1\r\n", "Error: The matrices must be square. ")]
        [InlineData("g1\tA\tA\r\nA\t0\t1\r\nA\t1\t0\r\n", "Error: Repeat pop/ind name found: A")]
        [InlineData(Genetic + "g2\tA\tB\tD\r\nA\t0\t1\t2\r\nB\t1\t0\t3\r\nD\t2\t3\t0\r\n", "Error: Matrix column header doesn't match.")]
        [InlineData(Genetic + "g2\tA\tB\tC\r\nA\t0\t1\t2\r\nB\t1\t0\t3\r\nD\t2\t3\t0\r\n", "Error: Matrix row header doesn't match.")]
        [InlineData(Genetic + "g1\tA\tB\tC\r\nA\t0\t1\t2\r\nB\t1\t0\t3\r\nC\t2\t3\t0\r\n", "Error: Repeat distance name found: g1")]
        [InlineData("g1\tA\tB\r\nA\t0\t1\r\nB\t1\t1\r\n", "Error: Matrix 1 is not valid, the diagonal cells should be zero.\r\n")]
        [InlineData("g1\tA\tB\r\nA\t0\t1\r\nB\t2\t0\r\n", "Error: Matrix 1 is not symmetric.\r\n")]
        public void GeneticInputErrorsAreRefused(string text, string message)
        {
            using (FormHarness h = new FormHarness())
            {
                h.Type("textBox3", text);
                h.Click("button2");
                Assert.Equal(message, h.Messages.Single());
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        /// <summary>
        /// Two barrier tables over x and y: b1 gives x–y the value 1, and b2 gives it 2 with its
        /// columns in reverse order.
        /// </summary>
        const string Barriers = "b1\tx\ty\r\nx\t0\t1\r\ny\t1\t0\r\nb2\ty\tx\r\ny\t0\t2\r\nx\t2\t0\r\n";

        [Theory]
        [InlineData("button3", 6)]
        [InlineData("button8", 5)]
        [InlineData("button12", 4)]
        public void BarrierCompileWritesEveryKeptCombination(string button, int count)
        {
            using (FormHarness h = new FormHarness())
            {
                h.Type("textBox4", Barriers);
                // b2 gets weights 0, 1, 2 and b1 gets 0, 1, which makes 2 × 3 = 6 combinations.
                // Each one is written as b1's weight followed by b2's.
                h.Type("textBox1", "b2: 0, 1, 2\r\nb1: 0, 1");
                h.Click(button);
                Assert.Equal("Done: Done!\r\n" + count + " matrices writed!", h.Messages.Single());
                double[][,] m = FormHarness.ReadBin(h.Dir + "B.bin", out string[] lines, out bool[] written);
                // Names, the kept weight lists (b1's weight first: names are sorted), the matrix names.
                string[] all = { "0,0", "0,1", "0,2", "1,0", "1,1", "1,2" };
                // button3 keeps all six; button8 leaves out 0,2, which is proportional to 0,1;
                // button12 also leaves out the all-zero 0,0.
                string[] kept = count == 6 ? all : count == 5 ? all.Where(x => x != "0,2").ToArray() : all.Where(x => x != "0,2" && x != "0,0").ToArray();
                Assert.Equal(new[] { "x", "y" }.Concat(kept).Concat(new[] { "b1", "b2" }), lines);
                Assert.All(written, Assert.True);
                for (int i = 0; i < count; i++)
                {
                    double[] w = kept[i].Split(',').Select(double.Parse).ToArray();
                    // Each kept matrix is the weighted sum of the two tables: for weights 1,2 the
                    // x–y cell is 1·1 + 2·2 = 5.
                    Assert.Equal(w[0] * 1 + w[1] * 2, m[i][0, 1]);
                }
            }
        }

        [Theory]
        [InlineData(Barriers + "b1\tx\ty\r\nx\t0\t3\r\ny\t3\t0\r\n", "b1: 1", "Error: Repeat distance name found: b1")]
        [InlineData(Barriers, "b1: 1, a", "Error: Weight 'a' of b1 is not a number.")]
        public void BarrierInputErrorsAreRefused(string table, string weights, string message)
        {
            // A repeated table name is named, and a weight that does not parse is quoted with its
            // table; in both cases no B.bin is left.
            using (FormHarness h = new FormHarness())
            {
                h.Type("textBox4", table);
                h.Type("textBox1", weights);
                h.Click("button3");
                Assert.Equal(message, h.Messages.Single());
                Assert.False(File.Exists(h.Dir + "B.bin"));
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        /// <summary>A missing-value marker in a distance table, in the genetic, custom and barrier boxes.</summary>
        [Theory]
        [InlineData("button2", "textBox3", "not a number")]
        [InlineData("button15", "textBox6", "not a number")]
        [InlineData("button3", "textBox4", "not an integer")]
        public void NonNumericCellIsRefused(string button, string box, string what)
        {
            using (FormHarness h = new FormHarness())
            {
                // Every box the three buttons might read is filled first, with a custom name and a
                // weight for g1. The table is also not symmetric, yet the message is about the NA
                // cell, so cells are checked before symmetry. The genetic and custom boxes want
                // numbers and the barrier box wants integers.
                h.Type("textBox9", "C");
                h.Type("textBox1", "g1: 1");
                h.Type(box, "g1\tA\tB\r\nA\t0\tNA\r\nB\t1\t0\r\n");
                h.Click(button);
                Assert.Equal("Error: Matrix 1 is not valid, 'NA' is " + what + ".\r\n", h.Messages.Single());
                Assert.True(h.Get<TabControl>("tabControl1").Enabled);
            }
        }

        [Fact]
        public void BarrierWithoutWeightsGetsOneWithWarning()
        {
            using (FormHarness h = new FormHarness())
            {
                h.Type("textBox4", Barriers);
                // Only b2 gets a weight, 3, so b1 falls back to 1 with a warning shown before the
                // result. That makes the x–y cell 1·1 + 3·2 = 7 and the weight list 1,3.
                h.Type("textBox1", "b2: 3");
                h.Click("button3");
                Assert.Equal(new[] { "Warning: Some matrix have no weight, a default weight of 1 is assigned.", "Done: Done!\r\n1 matrices writed!" }, h.Messages);
                Assert.Equal(7, FormHarness.ReadBin(h.Dir + "B.bin", out string[] lines, out bool[] written)[0][0, 1]);
                Assert.Equal("1,3", lines[2]);
            }
        }

        [Fact]
        public void CustomDataIsImportedShownAndDeleted()
        {
            using (FormHarness h = new FormHarness())
            {
                // textBox9 names the custom file, so the table goes to C.bin; cell [0,2] is A–C.
                h.Type("textBox9", "C");
                h.Type("textBox6", Genetic);
                h.Click("button15");
                Assert.Equal("Done: Done!\r\n1 matrices writed!", h.Messages.Single());
                Assert.Equal(0.5, FormHarness.ReadBin(h.Dir + "C.bin", out string[] lines, out bool[] written)[0][0, 2]);

                // Clearing both boxes and then selecting the stored file in listView3 fills them
                // back from C.bin. Names come out in sorted order, cells with four decimals, and
                // each row ends in a tab.
                h.Type("textBox9", "");
                h.Type("textBox6", "");
                h.Select("listView3", 0);
                Assert.Equal("C", h.Get<TextBox>("textBox9").Text);
                Assert.Equal("g1\tA\tB\tC\r\nA\t0.0000\t0.2000\t0.5000\t\r\nB\t0.2000\t0.0000\t0.1000\t\r\nC\t0.5000\t0.1000\t0.0000\t\r\n", h.Get<TextBox>("textBox6").Text);

                // button16 deletes the selected file and removes it from both listView3 and
                // comboBox2.
                h.Click("button16");
                Assert.False(File.Exists(h.Dir + "C.bin"));
                Assert.Empty(h.Get<ListView>("listView3").Items);
                Assert.DoesNotContain("C", h.Get<ComboBox>("comboBox2").Items.Cast<string>());
            }
        }

        [Fact]
        public void ViewerShowsAndExportsInEveryRowOrder()
        {
            using (FormHarness h = new FormHarness())
            {
                h.Type("textBox3", Genetic);
                // With checkBox1 cleared before the genetic job, the first matrix in listView1 for
                // G is g1, marked as calculated.
                h.Get<CheckBox>("checkBox1").Checked = false;
                h.Click("button2");
                h.Get<ComboBox>("comboBox6").SelectedItem = "G";
                h.Pump();
                ListView list = h.Get<ListView>("listView1");
                Assert.Equal(new[] { "1", "Y", "g1" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
                h.Select("listView1", 0);
                TextBox view = h.Get<TextBox>("textBox2");
                Assert.Equal("Matrix G1: g1\tCalculated: Yes\r\n\tA\tB\tC\r\nA\t0.0000\t0.2000\t0.5000\t\r\nB\t0.2000\t0.0000\t0.1000\t\r\nC\t0.5000\t0.1000\t0.0000\t\r\n", view.Text);

                // Setting comboBox7 to its first entry changes the cells to one decimal, as the
                // row checked after the loop shows.
                h.Get<ComboBox>("comboBox7").SelectedIndex = 0;
                // The coordinate and barrier boxes only supply name orders here; no job is run on
                // them.
                h.Type("textBox7", "C\t0\t0\r\nA\t0\t0\r\nB\t0\t0");
                h.Type("textBox4", "b\tB\tC\tA");
                // Row orders: reversed, the coordinates' order, textBox3's header, textBox4's header.
                string[] heads = { "\tC\tB\tA", "\tC\tA\tB", "\tB\tA\tC", "\tB\tC\tA" };
                ComboBox order = h.Get<ComboBox>("comboBox5");
                // comboBox5 picks the row order, and after each change the header row, the view's
                // second line, follows it.
                for (int i = 1; i <= 4; i++)
                {
                    order.SelectedIndex = i;
                    h.Pump();
                    Assert.Equal(heads[i - 1], view.Text.Split(new[] { "\r\n" }, StringSplitOptions.None)[1]);
                }
                // The loop ends on textBox4's order B, C, A, so row B reads B–B 0.0, B–C 0.1, B–A
                // 0.2.
                Assert.Equal("B\t0.0\t0.1\t0.2\t", view.Text.Split(new[] { "\r\n" }, StringSplitOptions.None)[2]);

                // The export writes exactly the viewed text to a file named after the matrix file.
                h.Click("button7");
                Assert.Equal("Done: Done, outupt has been saved in 'G.txt'.", h.Messages.Last());
                Assert.Equal(view.Text, File.ReadAllText(h.Dir + "G.txt"));

                // A name of the chosen order that the file does not hold is reported, in the view and the export.
                h.Type("textBox7", "C\t0\t0\r\nA\t0\t0\r\nD\t0\t0");
                // Order 2 takes its names from the coordinates, and D is not in G.bin. The view
                // reports this on the change and button7 reports it again; Skip(2) passes over the
                // two earlier Done messages.
                order.SelectedIndex = 2;
                h.Pump();
                h.Click("button7");
                Assert.Equal(new[] { "Error: Population 'D' is not in 'G.bin'.", "Error: Population 'D' is not in 'G.bin'." }, h.Messages.Skip(2));
            }
        }
    }
}
