/*
 * Compiles square integer matrices, read as a tab-separated table, into the B.bin matrix file, and
 * shows stored matrices from .bin files. The compile handler checks that every matrix block uses
 * one set of names, that barrier names are unique, that weights parse and are not negative, and
 * that each matrix has a zero diagonal and is symmetric. Only then does it hand the data to
 * CreateMatrixFile, getbarrierpars and getbarriervals. The viewers read a header of three Int32
 * values (count, size and the offset of the first record), then UTF-8 names, then fixed-size
 * records of one flag byte plus size*size doubles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using OSGeo.GDAL;
using System.Security.Cryptography;

namespace 测绘截图
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The button's text picks the mode. "Compile" sets writedhash to null, and any other text
        /// creates a hash list. "Compile unique &amp;&amp; nonzero matrices" also sets
        /// nonzerobarrier and seeds the list with hash 0. Each failed check re-enables tabControl1
        /// before returning, because the tabs are disabled at the start.
        /// </summary>
        void button3_Click_1(object sender, EventArgs e)
        {
            SaveSettings(null, null);
            // Compiling stops when BatchDelete with this pattern returns false.
            if (!BatchDelete("mantel *B*.txt"))
            {
                return;
            }
            tabControl1.Enabled = false;
            nonzerobarrier = ((Button)sender).Text == "Compile unique && nonzero matrices";
            string[,] arry;
            // A non-empty result names the input line whose element count differs from the others.
            // On success arry is a rectangular rows-by-columns table.
            string inperr = readtable(textBox4.Text, out arry);
            if (inperr != "")
            {
                MessageBox.Show("Number of elements of each line of the matrix do not match!\r\nAt line: '" + inperr + "'", "Error");
                tabControl1.Enabled = true;
                return;
            }
            // Each matrix block is cols rows long: a header row (barrier name, then cols-1
            // population names) followed by cols-1 data rows, each starting with its row name. For
            // example, 3 populations give cols=4, and two matrices give 8 lines.
            int lines = arry.GetLength(0);
            int cols = arry.GetLength(1);
            if (cols <= 2)
            {
                MessageBox.Show("The matrix should have at least two rows and two columns. ", "Error");
                tabControl1.Enabled = true;
                return;
            }
            // A line count that is not a whole multiple of cols would leave a partial block, so it
            // is rejected.
            if (lines % cols != 0)
            {
                MessageBox.Show("The matrices must be square. ", "Error");
                tabControl1.Enabled = true;
                return;
            }
            Dictionary<string, barrier> barriers = new Dictionary<string, barrier>();
            List<string> inds = new List<string>();
            // The first header row supplies the reference names. Sorting them fixes an
            // alphabetical index order that every matrix is stored in.
            for (int i = 0; i < cols - 1; i++)
            {
                inds.Add(arry[0, i + 1]);
            }
            inds.Sort();
            List<uint> covered = new List<uint>();
            foreach (string ind in inds)
            {
                if (ind == "")
                {
                    MessageBox.Show("Ind/pop name should not be empty.", "Error");
                    tabControl1.Enabled = true;
                    return;
                }
                // Duplicates are found by comparing HashUintString values, so two names with equal
                // hashes also count as a repeat.
                uint h = HashUintString(ind, 512);
                if (!covered.Contains(h))
                {
                    covered.Add(h);
                }
                else
                {
                    MessageBox.Show("Repeat pop/ind name found: " + ind, "Error");
                    tabControl1.Enabled = true;
                    return;
                }
            }
            // In every block, the sorted column headers and the sorted row headers must equal the
            // sorted reference names. Blocks may therefore list the same names in any order.
            for (int ln = 0; ln < lines; ln += cols)
            {
                List<string> l = new List<string>();
                for (int i = 0; i < cols - 1; i++)
                {
                    l.Add(arry[ln, i + 1]);
                }
                List<string> c = new List<string>();
                for (int i = 0; i < cols - 1; i++)
                {
                    c.Add(arry[ln + i + 1, 0]);
                }
                l.Sort();
                c.Sort();
                for (int i = 0; i < cols - 1; i++)
                {
                    if (inds[i] != l[i])
                    {
                        MessageBox.Show("Matrix column header doesn't match.", "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                    if (inds[i] != c[i])
                    {
                        MessageBox.Show("Matrix row header doesn't match.", "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                }
            }
            // Column 0 of each block's header row is the barrier name and the dictionary key. A
            // repeated name is rejected here, before the empty-name and hash checks below.
            for (int i = 0; i < lines; i += cols)
            {
                barrier mat = new barrier();
                mat.name = arry[i, 0];
                if (barriers.ContainsKey(mat.name)) { MessageBox.Show("Repeat distance name found: " + mat.name, "Error"); tabControl1.Enabled = true; return; }
                barriers[mat.name] = mat;
            }
            covered = new List<uint>();
            foreach (barrier ba in barriers.Values)
            {
                if (ba.name == "")
                {
                    MessageBox.Show("Barrier name should not be empty.", "Error");
                    tabControl1.Enabled = true;
                    return;
                }
                uint h = HashUintString(ba.name, 512);
                if (!covered.Contains(h))
                {
                    covered.Add(h);
                }
                else
                {
                    MessageBox.Show("Repeat distance name found: " + ba.name, "Error");
                    tabControl1.Enabled = true;
                    return;
                }
            }
            // rev maps a population name to its alphabetical index and is used to place each cell.
            Dictionary<string, int> rev = new Dictionary<string, int>();
            for (int i = 0; i < inds.Count; i++)
            {
                rev[inds[i]] = i;
            }

            // blist holds the barriers sorted by name. This order is passed to getbarrierpars and
            // getbarriervals and gives the column names cn.
            List<string> bnames = new List<string>();
            foreach (barrier b in barriers.Values)
            {
                bnames.Add(b.name);
            }
            bnames.Sort();
            List<barrier> blist = new List<barrier>();
            foreach (string b in bnames)
            {
                blist.Add(barriers[b]);
            }

            // Each weight line reads "name: w1, w2, ...". For example, "road: 1, 0.5" splits into
            // ["road","1","0.5"] and gives weights [1, 0.5]. A name given on two lines keeps only
            // its last line's weights.
            string[] weights = this.textBox1.Text.Split(new string[2] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string w in weights)
            {
                string[] spl = w.Split(new string[2] { ": ", ", " }, StringSplitOptions.RemoveEmptyEntries);
                if (!barriers.ContainsKey(spl[0]))
                {
                    MessageBox.Show(spl[0] + " in the left does not match barrier names in the right.", "Error");
                    tabControl1.Enabled = true;
                    return;
                }
                barriers[spl[0]].weights = new List<double>();
                for (int i = 1; i < spl.Length; i++)
                {
                    double wi;
                    // double.TryParse uses the current culture, so the decimal separator follows
                    // system settings.
                    if (!double.TryParse(spl[i], out wi)) { MessageBox.Show("Weight '" + spl[i] + "' of " + spl[0] + " is not a number.", "Error"); tabControl1.Enabled = true; return; }
                    barriers[spl[0]].weights.Add(wi);
                }
                foreach (double x in barriers[spl[0]].weights)
                {
                    if (x < 0)
                    {
                        MessageBox.Show("Weight should be non-negative.", "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                }
            }
            // Barriers without a weight line get the single weight 1.0. The warning is shown only
            // once, however many barriers lack weights.
            bool warn = true;
            foreach (barrier m in barriers.Values)
            {
                if (m.weights == null)
                {
                    m.weights = new List<double>() { 1.0 };
                    if (warn)
                    {
                        warn = false;
                        MessageBox.Show("Some matrix have no weight, a default weight of 1 is assigned.", "Warning");
                    }
                }
            }

            // writedhash is set up the same way before each of the two recursive passes, so state
            // left by the first pass does not carry into the second.
            List<string> combs = new List<string>();
            if (((Button)sender).Text == "Compile")
            {
                writedhash = null;
            }
            else
            {
                writedhash = new List<uint>();
                if (nonzerobarrier)
                {
                    writedhash.Add(0);
                }
            }
            // getbarrierpars starts at barrier index 0 with an empty prefix and collects
            // combination names into combs. These become the record names passed to
            // CreateMatrixFile.
            getbarrierpars(0, combs, "", blist);
            string[] cn = new string[blist.Count];
            for (int i = 0; i < cn.Length; i++)
            {
                cn[i] = blist[i].name;
            }
            // B.bin is written with the sorted population names, the combination names and the
            // barrier names. If this fails, nothing more is compiled.
            if (!CreateMatrixFile(inds.ToArray(), combs.ToArray(), "B.bin", cn)) { tabControl1.Enabled = true; return; }
            int len = cols - 1;
            // r is the number of blocks, and m is the first data row of block i, so its header row
            // is m-1. For example, with cols=4 and i=1, m=5: the header is row 4 and the data rows
            // are 5..7.
            for (int i = 0, r = lines / cols; i < r; i++)
            {
                int[,] dat = new int[len, len];
                int m = i * cols + 1;
                for (int j = 0; j < len; j++)
                {
                    // Cells go to dat[rev[row name], rev[column name]], so every matrix ends up in
                    // the same alphabetical order whatever order its block used.
                    int a1 = rev[arry[m + j, 0]];
                    for (int k = 0; k < len; k++)
                    {
                        int a2 = rev[arry[m - 1, k + 1]];
                        if (!int.TryParse(arry[m + j, k + 1], out dat[a1, a2])) { MessageBox.Show("Matrix " + (i + 1) + " is not valid, '" + arry[m + j, k + 1] + "' is not an integer.\r\n", "Error"); tabControl1.Enabled = true; return; }
                    }
                }
                // The diagonal must be zero. Starting k at j compares each upper-triangle cell
                // with its mirror once, which is enough to prove symmetry.
                for (int j = 0; j < len; j++)
                {
                    if (dat[j, j] != 0)
                    {
                        MessageBox.Show("Matrix " + (i + 1) + " is not valid, the diagonal cells should be zero.\r\n", "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                    for (int k = j; k < len; k++)
                    {
                        if (dat[j, k] != dat[k, j])
                        {
                            MessageBox.Show("Matrix " + (i + 1) + " is not symmetric.\r\n", "Error");
                            tabControl1.Enabled = true;
                            return;
                        }
                    }
                }
                // The parsed matrix is attached to the barrier named in this block's header row.
                barriers[arry[m - 1, 0]].mat = dat;
            }
            // barrierid starts at 0 and is reported afterwards as the number of matrices written.
            barrierid = 0;
            if (((Button)sender).Text == "Compile")
            {
                writedhash = null;
            }
            else
            {
                writedhash = new List<uint>();
                if (nonzerobarrier)
                {
                    writedhash.Add(0);
                }
            }
            // The recursion starts from a zero-filled len-by-len accumulator.
            getbarriervals(0, new double[len, len], "", blist, len);
            MessageBox.Show("Done!\r\n" + barrierid + " matrices writed!", "Done");
            // The file list is refreshed so the new B.bin appears.
            ListBinFiles();
            tabControl1.Enabled = true;
        }

        void comboBox6_SelectedIndexChanged(object sender, EventArgs e)
        {
            PreSaveSettings(null, null);
            ShowMatrixList();
        }

        void comboBox5_SelectedIndexChanged(object sender, EventArgs e)
        {
            PreSaveSettings(null, null);
            ShowMatrix();
        }

        void comboBox7_SelectedIndexChanged(object sender, EventArgs e)
        {
            // decstr gets "F" plus the one-based index, so index 2 gives "F3".
            decstr = "F" + (this.comboBox7.SelectedIndex + 1);
            PreSaveSettings(null, null);
            ShowMatrix();
        }

        /// <summary>
        /// Renders the record selected in listView1 from the file named by comboBox6, with rows and
        /// columns in the order chosen in comboBox5. It returns with an empty textBox2 when the
        /// file is missing or nothing is selected.
        /// </summary>
        void ShowMatrix()
        {
            textBox2.Text = "";
            string fn = this.comboBox6.Text + ".bin";
            string fnp = this.comboBox6.Text;
            if (!File.Exists(fn))
            {
                return;
            }
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }
            int selin = listView1.SelectedItems[0].Index;

            BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // The record count is not needed here. size is the population count, and nextblo is
            // the byte offset of the first record, just after the names.
            br.ReadInt32();
            int size = br.ReadInt32();
            int nextblo = br.ReadInt32();
            string namestr = Encoding.UTF8.GetString(br.ReadBytes(nextblo - 12));
            // Names hold the size population names first, then one name per record, so record
            // selin is named names[size + selin].
            string[] names = namestr.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            StreamWriter sw = new StreamWriter(new MemoryStream());
            // Each record is one flag byte plus size*size doubles. For example, with size 3 a
            // record is 73 bytes, and record 2 starts at nextblo+146.
            br.BaseStream.Position = nextblo + selin * (size * size * 8 + 1);
            bool isfin = br.ReadBoolean();
            sw.Write("Matrix "+ fnp + (selin + 1) + ": ");
            sw.Write(names[size + selin]);
            sw.Write("\tCalculated: " + (isfin ? "Yes" : "No"));
            sw.Write("\r\n");
            byte[] d = br.ReadBytes(size * size * 8);
            double[,] dou = new double[size, size];
            // BlockCopy fills the rectangular array in row-major order, matching how the record
            // bytes are laid out.
            Buffer.BlockCopy(d, 0, dou, 0, size * size * 8);
            br.Close();
            List<string> p = new List<string>();
            List<string> srcpop = new List<string>();
            int[] reo = new int[size];
            for (int i = 0; i < size; i++)
            {
                srcpop.Add(names[i]);
            }
            // Order 0 (or none) uses the stored order, and 1 reverses it. Order 2 takes the first
            // tab field of each line of textBox7. Orders 3 and 4 take the header line of textBox3
            // or textBox4 and skip its first field.
            if (comboBox5.SelectedIndex <= 0)
            {
                for (int i = 0; i < size; i++)
                {
                    p.Add(names[i]);
                }
            }
            else if (comboBox5.SelectedIndex == 1)
            {
                for (int i = 0; i < size; i++)
                {
                    p.Add(names[size - 1 - i]);
                }
            }
            else if (comboBox5.SelectedIndex == 2)
            {
                string[] lines = this.textBox7.Text.Split(new string[2] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < size; i++)
                {
                    // There must be at least size lines; a line with no tab is taken whole as a name.
                    p.Add(lines[i].Split('\t')[0]);
                }
            }
            else if (comboBox5.SelectedIndex == 3)
            {
                string[] lines = this.textBox3.Text.Split(new string[2] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The header must hold at least size+1 non-empty fields, or indexing lines[i + 1]
                // fails.
                lines = lines[0].Split(new char[1] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < size; i++)
                {
                    p.Add(lines[i + 1]);
                }
            }
            else if (comboBox5.SelectedIndex == 4)
            {
                string[] lines = this.textBox4.Text.Split(new string[2] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                lines = lines[0].Split(new char[1] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < size; i++)
                {
                    p.Add(lines[i + 1]);
                }
            }
            for (int i = 0; i < p.Count; i++)
            {
                // Maps each display position to its stored index. A name in p that is not among
                // the stored population names is reported and nothing is shown.
                reo[i] = srcpop.IndexOf(p[i]);
                if (reo[i] == -1) { sw.Close(); MessageBox.Show("Population '" + p[i] + "' is not in '" + fn + "'.", "Error"); return; }
            }
            for (int i = 0; i < size; i++)
            {
                sw.Write("\t");
                sw.Write(p[i]);
            }
            sw.Write("\r\n");
            // The decimal count comes from comboBox7's text. For example, "4" gives "F4", so
            // 0.12345 shows as 0.1235.
            string format = "F" + this.comboBox7.Text;
            for (int i = 0; i < size; i++)
            {
                sw.Write(p[i]);
                sw.Write("\t");
                for (int j = 0; j < size; j++)
                {
                    sw.Write(dou[reo[i], reo[j]].ToString(format));
                    sw.Write("\t");
                }
                sw.Write("\r\n");
            }
            // The text is built in a MemoryStream, flushed and rewound before it is read back
            // whole into textBox2.
            StreamReader sr = new StreamReader(sw.BaseStream);
            sw.Flush();
            sr.BaseStream.Position = 0;
            textBox2.Text = sr.ReadToEnd();
        }

        /// <summary>
        /// Lists the records of L.bin with their number, a Y/N flag and their name, using the same
        /// header and record layout as ShowMatrix.
        /// </summary>
        void ShowLandscapeList()
        {
            // The selection is remembered by index and restored after the list is rebuilt, when
            // the list still has that row.
            int pos = -1;
            if(listViewDouble1.SelectedItems.Count > 0)
            {
                pos = listViewDouble1.SelectedItems[0].Index;
            }
            listViewDouble1.Items.Clear();

            string fn = "L.bin";
            if (!File.Exists(fn))
            {
                return;
            }

            BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            int count = br.ReadInt32();
            int size = br.ReadInt32();
            int nextblo = br.ReadInt32();
            string namestr = Encoding.UTF8.GetString(br.ReadBytes(nextblo - 12));
            string[] names = namestr.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            int bytelen = size * size * 8;
            br.BaseStream.Position = nextblo;
            for (int i = 0; i < count; i++)
            {
                listViewDouble1.Items.Add(new ListViewItem(new string[]
                { (i + 1).ToString(), br.ReadBoolean() ? "Y" : "N"  , names[size + i] }));
                // After the flag byte is read, the record's doubles are skipped so the next read
                // lands on the next record's flag.
                br.BaseStream.Position += bytelen;
            }
            br.Close();
            if (pos != -1 && pos < listViewDouble1.Items.Count)
            {
                listViewDouble1.Items[pos].Selected = true;
            }
        }

        /// <summary>
        /// Lists the records of the file named by comboBox6 with number, flag and name. The list is
        /// cleared before the file check, so a missing file leaves it empty.
        /// </summary>
        void ShowMatrixList()
        {
            listView1.Items.Clear();
            string fn = this.comboBox6.Text + ".bin";
            if (!File.Exists(fn))
            {
                return;
            }
            BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            int count = br.ReadInt32();
            int size = br.ReadInt32();
            int nextblo = br.ReadInt32();
            string namestr = Encoding.UTF8.GetString(br.ReadBytes(nextblo - 12));
            string[] names = namestr.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            int bytelen = size * size * 8;
            br.BaseStream.Position = nextblo;

            for (int i = 0; i < count; i++)
            {
                listView1.Items.Add(new ListViewItem(new string[]
                { (i + 1).ToString(), br.ReadBoolean() ? "Y" : "N"  , names[size + i] }));
                // Skipping bytelen moves past the doubles, so each step reads only flag bytes.
                br.BaseStream.Position+=bytelen;
            }
            br.Close();
        }

        /// <summary>
        /// Each selection change redraws the matrix. When the selection is cleared, ShowMatrix
        /// empties textBox2 and returns.
        /// </summary>
        void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowMatrix();
        }
    }
}
