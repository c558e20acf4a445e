/*
 * Event handlers of the main form that move landscape matrix data between typed text and a binary
 * matrix file, merge partial binary and text result files, and summarize Mantel test results. The
 * binary files share one layout: three Int32 values (matrix count, dimension, header length), a
 * UTF-8 name list, then one slot per matrix made of a flag byte and dimension² doubles. Importing,
 * viewing, merging and deleting datasets all read or write that layout. The statistics handler
 * parses a tab-separated results file named from the selected factors, weights factor
 * contributions by -ln(p), and counts significant tests with fdr. Path drawing for a list row is
 * gated by a Y/N column that the removal handler sets to N.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace 测绘截图
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Opens ISOLATION.Form2 as a modal dialog; toolStripButton8_Click shows the same form.
        /// </summary>
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            ISOLATION.Form2 f2 = new ISOLATION.Form2();
            f2.ShowDialog();
        }

        //***********************使用面板1---矩阵合并***************************************

        //******************************矩阵合并**********************************
        private void button9_Click(object sender, EventArgs e)
        {
            // Merges several binary matrix files that share a header into merged.bin in the
            // working directory. For each matrix slot, the first file in sorted path order whose
            // flag byte is set supplies the block. Selecting fewer than two files only shows an
            // error.
            if (DialogResult.OK == openFileDialog1.ShowDialog())
            {
                if (openFileDialog1.FileNames.Length > 1)
                {
                    List<string> filenames = new List<string>();
                    foreach (string filename in openFileDialog1.FileNames)
                    {
                        filenames.Add(filename);
                    }
                    // Sorting decides which file wins when several carry the same slot: the path
                    // that sorts first.
                    filenames.Sort();

                    int i, n, m, l;
                    string fac;
                    int len;
                    byte[] mat;
                    //merging
                    //read file header
                    BinaryReader br = new BinaryReader(new FileStream(filenames[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    // The first file's header is the reference: m matrices of l × l doubles and n
                    // header bytes. The first 12 of those bytes are these three Int32 values and
                    // the rest is the UTF-8 name text.
                    m = br.ReadInt32();
                    l = br.ReadInt32();
                    n = br.ReadInt32();
                    fac = Encoding.UTF8.GetString(br.ReadBytes(n - 12));
                    br.Close();
                    //create new file and write header
                    Dictionary<int, bool> exist = new Dictionary<int, bool>();
                    //read 1st file
                    mat = ReadMatrixExpand(-1, filenames[0]);
                    // A null from ReadMatrixExpand with index -1 is taken as the first file being
                    // in the wrong format; merged.bin has not been opened yet at this point.
                    if (mat == null)
                    {
                        MessageBox.Show("Format mismatch, maybe not a landscape matrix!", "Error");
                        br.Close();
                        return;
                    }
                    // FileMode.Create truncates any earlier merged.bin, so each merge starts from
                    // an empty file.
                    BinaryWriter bw = new BinaryWriter(new FileStream("merged.bin", FileMode.Create, FileAccess.Write, FileShare.ReadWrite));

                    bw.Write(m);
                    bw.Write(l);
                    // The header length is recomputed from the text's UTF-8 byte count; e.g. 40
                    // bytes of names give 52.
                    bw.Write(12 + Encoding.UTF8.GetByteCount(fac));
                    bw.Write(Encoding.UTF8.GetBytes(fac));
                    // Each slot is 1 flag byte plus l·l doubles. The zero-filled buffer writes
                    // every slot with a false flag, so later writes can seek to any slot. Example:
                    // l = 2 gives 2·2·8 + 1 = 33 bytes per slot.
                    byte[] b2 = new byte[l * l * 8 + 1];
                    for (i = 0; i < m; i++)
                    {
                        bw.Write(b2);
                    }
                    bw.Flush();

                    // The data read with index -1 from the first file is written once, before the
                    // per-slot pass.
                    WriteMatrixExpand(mat, -1, "merged.bin");
                    //read each file
                    foreach (string fname in filenames)
                    {
                        br = new BinaryReader(new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                        int m_cur = br.ReadInt32();
                        int l_cur = br.ReadInt32();
                        len = br.ReadInt32();
                        string fac_cur = Encoding.UTF8.GetString(br.ReadBytes(len - 12));
                        // Every file must carry the same names, matrix count, dimension and header
                        // length as the first. Otherwise the partial merged.bin is closed, deleted
                        // and the merge stops.
                        if (fac_cur != fac || m_cur != m || l_cur != l || len != n)
                        {
                            MessageBox.Show("Format mismatch!", "Error");
                            br.Close();
                            bw.Close();
                            File.Delete("merged.bin");
                            return;
                        }
                        // Seeks past the header so the next byte read is the flag of slot 0.
                        br.BaseStream.Position = len;

                        for (i = 0; i < m; i++)
                        {
                            // ReadBoolean runs before the ContainsKey test, so the flag byte is
                            // consumed on both branches. The else branch then only has to skip the
                            // l·l·8 data bytes.
                            if (br.ReadBoolean() && !exist.ContainsKey(i))
                            {
                                //write this to file
                                bw.BaseStream.Position = len + i * (l * l * 8 + 1);
                                // The block goes to the same offset it has in the source, len +
                                // i·(l·l·8 + 1); e.g. with len 52 and l 2, slot 3 starts at 52 +
                                // 99 = 151.
                                bw.Write(true);
                                bw.Write(br.ReadBytes(l * l * 8));

                                // ReadMatrixExpand(i, fname) is read and passed to
                                // WriteMatrixExpand for the same slot. exist is set before the
                                // null check, and a null result aborts and deletes the output.
                                mat = ReadMatrixExpand(i, fname);
                                exist[i] = true;
                                if (mat == null)
                                {
                                    MessageBox.Show("Format mismatch!", "Error");
                                    br.Close();
                                    bw.Close();
                                    File.Delete("merged.bin");
                                    return;
                                }
                                WriteMatrixExpand(mat, i, "merged.bin");
                            }
                            else
                                br.BaseStream.Position += l * l * 8;
                        }
                        br.Close();
                    }
                    bw.Close();
                    MessageBox.Show("Merged file saved in 'merged.bin'", "Done");
                    return;
                }
                // Reached only when the dialog returned OK with fewer than two files.
                MessageBox.Show("At least two files should be select.", "Error");

            }
        }

        //******************************显示帮助文档****************************

        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            // Same modal dialog as toolStripButton7_Click.
            ISOLATION.Form2 f2 = new ISOLATION.Form2();
            f2.ShowDialog();
        }
        //*************************使用面板4-ols*******************************************

        //******************************统计检验结果****************************
        private void button13_Click(object sender, EventArgs e)
        {
            // Summarizes one Mantel run. The results file name is built from the X and Y matrix
            // names and the selected factors. The handler shows FDR counts, the strongest
            // significant R and R², and each factor's share of the -ln(p)-weighted contributions.
            SaveSettings(null, null);
            string inx = comboBox2.Text;
            string iny = comboBox3.Text;
            string a = "";
            string b = "";
            string c = "";
            string d = "";
            string e1 = "";
            string f = "";
            string g = "";
            string h = "";
            string i = "";
            string j = "";
            List<string> ss = new List<string>();
            // Empty boxes are left out. The ten variables a to j take the sorted selections in
            // order and later ones stay empty; with no selection a is empty and the name has no
            // factor part.
            if (comboBox4.Text != "")
                ss.Add(comboBox4.Text);
            if (comboBox9.Text != "")
                ss.Add(comboBox9.Text);
            if (comboBox10.Text != "")
                ss.Add(comboBox10.Text);
            if (comboBox11.Text != "")
                ss.Add(comboBox11.Text);
            if (comboBox12.Text != "")
                ss.Add(comboBox12.Text);
            if (comboBox16.Text != "")
                ss.Add(comboBox16.Text);
            if (comboBox17.Text != "")
                ss.Add(comboBox17.Text);
            if (comboBox18.Text != "")
                ss.Add(comboBox18.Text);
            if (comboBox19.Text != "")
                ss.Add(comboBox19.Text);
            if (comboBox20.Text != "")
                ss.Add(comboBox20.Text);
            ss.Sort();
            switch (ss.Count)
            {
                case 1:
                    a = ss[0];
                    break;
                case 2:
                    a = ss[0];
                    b = ss[1];
                    break;
                case 3:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    break;
                case 4:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    break;
                case 5:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    e1 = ss[4];
                    break;
                case 6:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    e1 = ss[4];
                    f = ss[5];
                    break;
                case 7:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    e1 = ss[4];
                    f = ss[5];
                    g = ss[6];
                    break;
                case 8:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    e1 = ss[4];
                    f = ss[5];
                    g = ss[6];
                    h = ss[7];
                    break;
                case 9:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    e1 = ss[4];
                    f = ss[5];
                    g = ss[6];
                    h = ss[7];
                    i = ss[8];
                    break;
                case 10:
                    a = ss[0];
                    b = ss[1];
                    c = ss[2];
                    d = ss[3];
                    e1 = ss[4];
                    f = ss[5];
                    g = ss[6];
                    h = ss[7];
                    i = ss[8];
                    j = ss[9];
                    break;
            }
            // The factor selections are sorted before being joined, so the file name does not
            // depend on which boxes were filled. Example: X "T", Y "M", selections "b" and
            // "a" give "mantel TM.ab.txt".
            string infile = "mantel " + inx + iny + (a == "" ? "" : ("." + a + b + c + d + e1 + f + g + h + i + j)) + ".txt";
            if (!File.Exists(infile))
            {
                MessageBox.Show("Mantel tests results file '" + infile + "' doesn't exist.", "Error");
                return;
            }

            StreamReader sr_in = new StreamReader(new FileStream(infile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
            // The file is read twice: this pass counts lines to size the arrays, then the stream
            // is rewound for parsing.
            int N = 0;
            while (!sr_in.EndOfStream)
            {
                string line = sr_in.ReadLine();
                N++;
            }
            if (N == 0)
            {
                sr_in.Close();
                MessageBox.Show("Mantel tests results file '" + infile + "' is empty.", "Error");
                return;
            }
            sr_in.BaseStream.Position = 0;

            // The factor names of the X matrix set how many contribution values are read from each
            // line and label the printed shares.
            string[] facs = GetMatrixFactorName(inx);
            double[] totalcontribute = new double[facs.Length];
            double[] contribute = new double[facs.Length];
            double[] pi = new double[N];
            double[] ri = new double[N];
            double[] r2i = new double[N];
            int[] id = new int[N];

            int num = 0;
            while (!sr_in.EndOfStream)
            {
                string line = sr_in.ReadLine();
                string[] word = line.Split('\t');
                // A leading U+FEFF byte-order mark on the first line is removed before the test id
                // is parsed.
                if (word[0][0] == 0Xfeff)
                {
                    id[num] = int.Parse(word[0].Substring(1));
                }
                else
                {
                    id[num] = int.Parse(word[0]);
                }

                // Columns are test id, r, p, r², then a contribution field. Splitting that field
                // on ':' and ',' leaves a leading token that is skipped, so value k sits at
                // word1[k + 1].
                ri[num] = double.Parse(word[1]);
                pi[num] = double.Parse(word[2]);
                r2i[num] = double.Parse(word[3]);
                string[] word1 = word[4].Split(':', ',');
                // Starting the sum at 1e-100 keeps a line whose contributions are all zero from
                // dividing by zero; its shares become 0.
                double suk = 1e-100;
                for (int iik = 0; iik < contribute.Length; iik++)
                {
                    contribute[iik] = double.Parse(word1[iik + 1]);
                    suk = suk + contribute[iik];
                }
                for (int iik = 0; iik < totalcontribute.Length; iik++)
                {
                    // Each test adds -ln(pi) times the factor's share of that line's
                    // contributions. Example: pi = 0.01 with contributions 3 and 1 gives 4.605 ×
                    // 0.75 = 3.45 and 4.605 × 0.25 = 1.15.
                    totalcontribute[iik] += (-Math.Log(pi[num])) * contribute[iik] / suk;
                }
                num++;
            }
            sr_in.Close();
            int[] l1 = new int[N];
            l1[N - 1] = N;
            for (int l = N - 2; l >= 0; l--)
            {
                if (pi[l] == pi[l + 1])
                    l1[l] = l1[l + 1];
            }
            // The summed weights are rescaled to fractions of 1; e.g. totals 3.45 and 1.15 become
            // 0.75 and 0.25. If every p is 1, each -ln(p) is 0 and the shares come out as NaN.
            double tc = 0;
            foreach (double iii in totalcontribute)
            {
                tc += iii;
            }
            for (int l = 0; l < totalcontribute.Length; l++)
            {
                totalcontribute[l] /= tc;
            }
            int nsigpos;
            int nsigneg;
            int nnsig;
            PR maxr;
            PR maxr2;
            // double.Parse throws if the alpha box does not hold a number in the current culture's
            // format.
            double alpha = double.Parse(comboBox8.Text);




            maxr = new PR(id[0], ri[0], pi[0], r2i[0]);
            maxr2 = new PR(id[0], ri[0], pi[0], r2i[0]);
            // The third column (pi) is passed as fdr's P argument and the second column (ri) as
            // its R argument, so significance and ordering inside fdr run on pi, the same value
            // whose -log weights the factor contributions.
            fdr(id, ri, pi, r2i, alpha, out nsigpos, out nsigneg, out nnsig, out maxr, out maxr2);


            // Placeholders {1}, {2} and {3} receive nsigneg, nnsig and nsigpos, labelled r < 0, r
            // = 0 and r > 0. decstr formats both maxima and the factor shares.
            string s1 = string.Format("Max significant R: \r\n{5}\r\nMax significant R2: \r\n{6}\r\nFDR adjust with alpha={0}\r\n  #total={4}\r\n  #(r < 0)={1}\r\n  #(r = 0)={2}\r\n  #(r > 0)={3}\r\n\r\nContribution of each factor (w*i)", alpha, nsigneg, nnsig, nsigpos, N, maxr == null ? "" : maxr.ToString(decstr), maxr2 == null ? "" : maxr2.ToString(decstr));

            for (int l = 0; l < facs.Length; l++)
            {
                s1 = s1 + "\r\n  " + facs[l] + ": " + totalcontribute[l].ToString(decstr);
            }
            MessageBox.Show(s1, "Results");
        }

        /// <summary>
        /// Orders PR records by ascending P and serves as the Comparison passed to List.Sort in
        /// fdr. Equal P values compare as 0, and List.Sort does not keep their input order.
        /// </summary>
        public int Compare(PR x, PR y)
        {
            if (x.P > y.P) return 1;
            if (x.P < y.P) return -1;
            return 0;
        }

        /// <summary>
        /// Counts significant tests separately for the lower tail (P &lt; 0.05) and the upper tail
        /// (P &gt; 0.95); tests in between are never significant. Each tail is ranked and PR.adjust
        /// receives n/rank, the Benjamini–Hochberg ratio. At least one test is needed because ID[0]
        /// is read; button13 rejects empty files first.
        /// </summary>
        void fdr(int[] ID, double[] R, double[] P, double[] R2, double alpha, out int nsigpos, out int nsigneg, out int nnsig, out PR maxR, out PR maxR2)
        {
            List<PR> poslist = new List<PR>();
            List<PR> neglist = new List<PR>();
            int i1 = P.Length;
            // Upper-tail P values are folded into a lower tail as ra − P, with ra = 1 + 1/n; e.g.
            // n = 100 gives ra = 1.01, so P = 0.99 becomes 0.02.
            double ra = 1 + 1.0 / i1;
            for (int a = 0; a < i1; a++)
            {
                if (P[a] < 0.05)
                    poslist.Add(new PR(ID[a], R[a], P[a], R2[a]));
                else if (P[a] > 0.95)
                    neglist.Add(new PR(ID[a], R[a], ra - P[a], R2[a]));
            }
            // maxR and maxR2 start from the first record; the first significant positive-tail
            // entry replaces them, and later ones only with a strictly larger value.
            maxR = new PR(ID[0], R[0], P[0], R2[0]);
            maxR2 = new PR(ID[0], R[0], P[0], R2[0]);
            poslist.Sort(Compare);
            neglist.Sort(Compare);
            // c1 and c2 hold each sorted entry's rank, and tied P values all get the highest rank
            // in their run. Example: sorted P 0.01, 0.02, 0.02, 0.04 gives ranks 1, 3, 3, 4.
            int[] c1 = new int[poslist.Count];
            int[] c2 = new int[neglist.Count];

            if (poslist.Count > 0)
            {
                // Filled from the end, so a tied entry copies the rank already set for its right
                // neighbour.
                c1[poslist.Count - 1] = poslist.Count;
                for (int a = poslist.Count - 2; a >= 0; a--)
                {
                    if (poslist[a].P == poslist[a + 1].P)
                        c1[a] = c1[a + 1];
                    else
                        c1[a] = (a + 1);
                }
            }

            if (neglist.Count > 0)
            {
                c2[neglist.Count - 1] = neglist.Count;
                for (int a = neglist.Count - 2; a >= 0; a--)
                {
                    if (neglist[a].P == neglist[a + 1].P)
                        c2[a] = c2[a + 1];
                    else
                        c2[a] = (a + 1);
                }
            }

            nsigpos = 0;
            nsigneg = 0;
            {
                bool bb1 = false, bb2 = false;
                for (int a = 0; a < poslist.Count; a++)
                {
                    // The ratio uses i1, the count of all tests including those in neither tail,
                    // not the tail's own size; e.g. 100 tests and rank 3 give 33.33. The test
                    // against alpha reads P after adjust.
                    poslist[a].adjust((double)i1 / c1[a]);
                    if (poslist[a].P < alpha)
                    {
                        // maxR and maxR2 are tracked independently over significant positive-tail
                        // entries, so they may name different tests.
                        if (!bb2 || poslist[a].R2 > maxR2.R2)
                        {
                            maxR2 = poslist[a];
                            bb2 = true;
                        }
                        if (!bb1 || poslist[a].R > maxR.R)
                        {
                            maxR = poslist[a];
                            bb1 = true;
                        }
                        nsigpos++;
                    }
                }
                // null tells the caller that no entry is significant; the summary then prints an
                // empty line.
                if (!bb1) maxR = null;
                if (!bb2) maxR2 = null;
                for (int a = 0; a < neglist.Count; a++)
                {
                    // Upper-tail entries only add to the count; they never become maxR or maxR2.
                    neglist[a].adjust((double)i1 / c2[a]);
                    if (neglist[a].P < alpha)
                    {
                        nsigneg++;
                    }
                }
            }
            // Every test not counted significant in either tail, including those in neither list,
            // is reported as non-significant.
            nnsig = i1 - nsigpos - nsigneg;
        }

        /// <summary>
        /// Bonferroni variant with the same outputs. A test counts when its P, or 1 + 1/n − P for
        /// the upper tail, is below alpha/n; e.g. alpha 0.05 over 100 tests gives 0.0005. Entries
        /// stay in input order and P is not adjusted.
        /// </summary>
        void bonferroni(int[] ID, double[] R, double[] P, double[] R2, double alpha, out int nsigpos, out int nsigneg, out int nnsig, out PR maxR, out PR maxR2)
        {
            List<PR> poslist = new List<PR>();
            List<PR> neglist = new List<PR>();
            int i1 = P.Length;
            double p = alpha / i1;
            double t1 = 1 + 1.0 / i1;
            for (int a = 0; a < i1; a++)
            {
                if (P[a] < p)
                    poslist.Add(new PR(ID[a], R[a], P[a], R2[a]));
                else if (t1 - P[a] < p)
                    neglist.Add(new PR(ID[a], R[a], t1 - P[a], R2[a]));
            }
            maxR = new PR(ID[0], R[0], P[0], R2[0]);
            maxR2 = new PR(ID[0], R[0], P[0], R2[0]);
            // Every listed entry already passed the threshold, so the counts are the list sizes.
            nsigpos = poslist.Count;
            nsigneg = neglist.Count;
            bool b1 = false, b2 = false;
            for (int a = 0; a < poslist.Count; a++)
            {
                if (!b2 || poslist[a].R2 > maxR2.R2)
                {
                    maxR2 = poslist[a];
                    b2 = true;
                }
                if (!b1 || poslist[a].R > maxR.R)
                {
                    maxR = poslist[a];
                    b1 = true;
                }
            }
            if (!b1) maxR = null;
            if (!b2) maxR2 = null;
            nnsig = i1 - nsigpos - nsigneg;
        }

        /// <summary>
        /// Merges tab-separated result files into dir + merged.txt. Files are read in sorted path
        /// order, and for each integer test id in the first column only the first line seen is
        /// kept.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
            if (DialogResult.OK == openFileDialog2.ShowDialog())
            {
                if (openFileDialog2.FileNames.Length > 1)
                {
                    List<string> filenames = new List<string>();
                    foreach (string filename in openFileDialog2.FileNames)
                    {
                        filenames.Add(filename);
                    }
                    filenames.Sort();

                    Dictionary<int, bool> dic = new Dictionary<int, bool>();
                    StreamWriter sw = new StreamWriter(new FileStream(dir + "merged.txt", FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
                    StreamReader sr;
                    foreach (string filename in filenames)
                    {
                        sr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.UTF8);
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // 65279 is U+FEFF, the byte-order mark; it is dropped so the id parses
                            // and the line is written without it.
                            if (line[0] == 65279)
                                line = line.Substring(1);
                            // The id is the text before the first tab; lines whose id was already
                            // written are skipped.
                            int i1 = int.Parse(line.Substring(0, line.IndexOf("\t")));
                            if (!dic.ContainsKey(i1))
                            {
                                sw.WriteLine(line);
                                dic[i1] = true;
                            }
                        }
                        sr.Close();
                    }
                    sw.Close();
                    MessageBox.Show("Merged file saved in 'merged.txt'", "Done");
                    return;
                }
                MessageBox.Show("At least two files should be select.", "Error");
            }
        }

        private void toolStripButton7_Click_1(object sender, EventArgs e)
        {
            // Hands manual.pdf, a path relative to the working directory, to the xdg-open desktop
            // opener.
            Process.Start("xdg-open", "manual.pdf");
        }

        private void button16_Click(object sender, EventArgs e)
        {
            if (listView3.SelectedItems.Count > 0)
            {

                // Deletes the selected dataset's binary file under dir, then refreshes the list.
                File.Delete(dir + listView3.SelectedItems[0].Text + ".bin");
                ListBinFiles();
            }
        }

        //******************************************创建新数据*************************************

        private void button15_Click(object sender, EventArgs e)
        {
            // Imports the stacked matrices in textBox6 as the binary dataset named by textBox9.
            // Result files matching 'mantel *name*.txt' are passed to BatchDelete first, and a
            // false return cancels the import.
            SaveSettings(null, null);
            if (!BatchDelete("mantel *" + textBox9.Text + "*.txt"))
                return;
            // The tab control stays disabled during the import and is re-enabled on every return
            // path below.
            tabControl1.Enabled = false;
            string[,] mat;
            // readtable fills mat. It returns an empty string when all lines have equal element
            // counts, otherwise the offending line.
            string s = readtable(textBox6.Text, out mat);
            if (s != "")
            {
                MessageBox.Show("Number of elements of each line of the matrix do not match!\r\nAt line: '" + s + "'", "Error");
                tabControl1.Enabled = true;
                return;
            }
            // The table is a stack of blocks, each l rows high. A header row holds the distance
            // name in column 0 and individual names after it, then come l − 1 data rows that start
            // with a row name. Example: two 3 × 3 matrices give an 8 × 4 table, so m = 8 and l =
            // 4.
            int m = mat.GetLength(0);
            int l = mat.GetLength(1);
            // l includes the label column, so l ≤ 2 means one individual or fewer.
            if (l <= 2)
            {
                MessageBox.Show("The matrix should have at least two rows and two columns. ", "Error");
                tabControl1.Enabled = true;
                return;
            }
            // A row count that is not a multiple of l means some block is incomplete.
            if (m % l != 0)
            {
                MessageBox.Show("The matrices must be square. ", "Error");
                tabControl1.Enabled = true;
                return;
            }
            #region check format

            List<string> inds = new List<string>();
            for (int i = 0; i < l - 1; i++)
                inds.Add(mat[0, i + 1]);

            // The sorted names of the first header row become the reference order for every stored
            // matrix.
            inds.Sort();

            List<uint> dh = new List<uint>();
            uint cur;
            foreach (string s1 in inds)
            {
                if (s1 == "")
                {
                    MessageBox.Show("Ind/pop name should not be empty.", "Error");
                    tabControl1.Enabled = true;
                    return;
                }
                // Duplicates are found by comparing the values from HashUintString(s1, 512) rather
                // than the strings themselves.
                cur = HashUintString(s1, 512);
                if (!dh.Contains(cur))
                    dh.Add(cur);
                else
                {
                    MessageBox.Show("Repeat pop/ind name found: " + s1, "Error");
                    tabControl1.Enabled = true; return;
                }
            }
            // Each block's column header and row labels, once sorted, must equal the reference
            // list element by element, so blocks may list the same names in any order.
            for (int i = 0; i < m; i += l) //compare column head
            {
                List<string> inds1 = new List<string>();
                for (int j = 0; j < l - 1; j++)
                    inds1.Add(mat[i, j + 1]);
                List<string> inds2 = new List<string>();
                for (int j = 0; j < l - 1; j++)
                    inds2.Add(mat[i + j + 1, 0]);
                inds1.Sort();
                inds2.Sort();
                for (int j = 0; j < l - 1; j++)
                    if (inds[j] != inds1[j])
                    {
                        MessageBox.Show("Matrix column header doesn't match.", "Error");
                        tabControl1.Enabled = true; return;
                    }
                    else if (inds[j] != inds2[j])
                    {
                        MessageBox.Show("Matrix row header doesn't match.", "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
            }

            #endregion

            // Column 0 of each block's header row is that matrix's distance name; e.g. with l = 4
            // those are rows 0, 4, 8 and so on.
            string[] id = new string[m / l];
            for (int i = 0; i < m; i += l)
            {
                id[i / l] = mat[i, 0];
            }

            #region create file
            dh = new List<uint>();
            foreach (string s1 in id)
            {
                if (s1 == "")
                {
                    MessageBox.Show("Genetic distance name should not be empty.", "Error");
                    tabControl1.Enabled = true;
                    return;
                }
                cur = HashUintString(s1, 512);
                if (!dh.Contains(cur))
                    dh.Add(cur);
                else
                {
                    MessageBox.Show("Repeat distance name found: " + s1, "Error");
                    tabControl1.Enabled = true; return;
                }
            }
            // dic maps each name to its sorted position, which is where its row and column land in
            // k1.
            Dictionary<string, int> dic = new Dictionary<string, int>();
            for (int i = 0; i < inds.Count; i++)
            {
                dic[inds[i]] = i;
            }

            string newfilename = textBox9.Text + ".bin";
            // CreateMatrixFile gets the sorted names and the distance names. A false return
            // re-enables the form and stops before any matrix is written.
            if (!CreateMatrixFile(inds.ToArray(), id, newfilename, null)) { tabControl1.Enabled = true; return; }

            int mm = l - 1;
            int num1 = m / l;
            int ii = 0;
            for (int i = 0; i < num1; i++)
            {
                double[,] k1 = new double[mm, mm];
                // newi is the first data row of block i, one row below its header; e.g. l = 4 and
                // i = 1 give row 5.
                int newi = i * l + 1;
                for (int j = 0; j < mm; j++)
                {
                    int d1 = dic[mat[newi + j, 0]];
                    for (int k = 0; k < mm; k++)
                    {
                        // Cells are placed by name, not position. With sorted names A, B and a
                        // block whose header lists B, A, the cell in row A under column B goes to
                        // k1[0, 1].
                        int d2 = dic[mat[newi - 1, k + 1]];
                        if (!double.TryParse(mat[newi + j, k + 1], out k1[d1, d2]))
                        {
                            MessageBox.Show("Matrix " + (i + 1) + " is not valid, '" + mat[newi + j, k + 1] + "' is not a number.\r\n", "Error");
                            tabControl1.Enabled = true;
                            return;
                        }
                    }
                }
                // A cell that is not a number (above) or a nonzero diagonal rejects the import at
                // that matrix; matrices written before it stay in the file.
                for (int k = 0; k < mm; k++)
                    if (k1[k, k] != 0)
                    {
                        MessageBox.Show("Matrix " + (i + 1) + " is not valid, the diagonal cells should be zero.\r\n", "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                // Matrices are written with consecutive indices from 0, and ii ends as the number
                // written.
                WriteMatrixFile(k1, ii++, newfilename);
            }
            MessageBox.Show("Done!\r\n" + ii + " matrices writed!", "Done");
            ListBinFiles();
            tabControl1.Enabled = true;
            #endregion
        }

        /// <summary>
        /// Shows the selected dataset by reading its binary file back into textBox6 as stacked text
        /// blocks, in the layout button15_Click imports. textBox9 takes the dataset name, so a
        /// re-import writes to the same file.
        /// </summary>
        private void listView3_SelectedIndexChanged(object sender, EventArgs e)
        {
            textBox6.Text = "";
            if (listView3.SelectedItems.Count == 0)
                return;
            textBox9.Text = listView3.SelectedItems[0].Text;

            string filename = listView3.SelectedItems[0].Text + ".bin";

            StreamWriter sw_out = new StreamWriter(new MemoryStream());
            if (!File.Exists(filename))
            {
                MessageBox.Show("File '" + filename + "' not found.", "Error");
                sw_out.Close();
                return;
            }
            BinaryReader br = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));


            // Header: M matrices of L × L doubles and n header bytes. The text after the 12 header
            // bytes lists the L individual names followed by the M distance names, one per line.
            int M = br.ReadInt32();
            int L = br.ReadInt32();
            int n = br.ReadInt32();
            byte[] b = br.ReadBytes(n - 12);

            string[] ss1 = ( Encoding.UTF8.GetString(b)).Split(new char[] { '\r','\n'},StringSplitOptions.RemoveEmptyEntries);


            //compute the inds
            for (int k = M, q = 0; q < k; q++)
            {
                // The + 1 skips the slot's flag byte; every slot is read, whatever its flag holds.
                br.BaseStream.Position = n + q * (L * L * 8 + 1) + 1;
                byte[] bb1 = br.ReadBytes(L * L * 8);
                double[,] k1 = new double[L, L];
                // BlockCopy copies the raw bytes into the rectangular array in row-major order, so
                // byte offset 8·(r·L + c) becomes k1[r, c].
                Buffer.BlockCopy(bb1, 0, k1, 0, L * L * 8);



                List<string> inds1 = new List<string>();
                List<string> inds = new List<string>();
                int[] inds2 = new int[L];
                for (int i = 0; i < L; i++)
                {
                    inds.Add(ss1[i]);
                }


                // comboBox5 picks the display order. 0 or no selection keeps the stored order and
                // 1 reverses it. 2 takes the text before the first tab of each line in textBox7,
                // and 3 and 4 take the first row of textBox3 or textBox4 after its first cell.
                if (comboBox5.SelectedIndex <= 0)
                {
                    for (int j = 0; j < L; j++)
                        inds1.Add(ss1[j]);
                }
                else if (comboBox5.SelectedIndex == 1)
                {
                    for (int j = 0; j < L; j++)
                        inds1.Add(ss1[L - 1 - j]);
                }
                else if (comboBox5.SelectedIndex == 2)
                {
                    string[] ss3=textBox7.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < L; j++)
                        inds1.Add(ss3[j].Substring(0,ss3[j].IndexOf('\t')));
                }
                else if (comboBox5.SelectedIndex == 3)
                {
                    string[] ss4 = textBox3.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    ss4= ss4[0].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < L; j++)
                        inds1.Add(ss4[j + 1]);
                }
                else if (comboBox5.SelectedIndex == 4)
                {
                    string[] ss4 = textBox4.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    ss4 = ss4[0].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < L; j++)
                        inds1.Add(ss4[j + 1]);
                }

                // inds2 maps each display position to the stored index of that name, so
                // k1[inds2[j], inds2[ii2]] is the cell for the j-th and ii2-th displayed names.
                for (int j = 0; j < inds1.Count; j++)
                {
                    inds2[j] = inds.IndexOf(inds1[j]);
                }
                // ss1[L + q] is the distance name of matrix q and fills the first cell of the
                // block's header row.
                sw_out.Write(ss1[L + q]);
                for (int j = 0; j < L; j++)
                {
                    sw_out.Write("\t");
                    sw_out.Write(inds1[j]);
                }
                sw_out.Write("\r\n");
                for (int j = 0; j < L; j++)
                {
                    sw_out.Write(inds1[j]);
                    sw_out.Write("\t");
                    for (int ii2 = 0; ii2 < L; ii2++)
                    {
                        sw_out.Write(k1[inds2[j], inds2[ii2]] .ToString(decstr));
                        sw_out.Write("\t");
                    }
                    sw_out.Write("\r\n");
                }
            }
            // The writer targets a MemoryStream. After Flush the same stream is rewound and read
            // whole into textBox6, then closed through the writer.
            sw_out.Flush();
            br.Close();
            StreamReader sr = new StreamReader(sw_out.BaseStream);
            sr.BaseStream.Position = 0;
            textBox6.Text = sr.ReadToEnd();
            sw_out.Close();
        }

        private void listViewDouble1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Old path and cost images are cleared on every selection change, even when nothing
            // new is drawn.
            pictureBox1.Image = null;
            File.Delete(dir + "path.png");
            File.Delete(dir + "cost.png");
            // Only rows whose second column reads Y are drawn, using the row index and
            // comboBox15's selected index.
            if (listViewDouble1.SelectedItems.Count == 0 || listViewDouble1.SelectedItems[0].SubItems[1].Text != "Y")
                return;
            DateTime dt = DateTime.Now;
            showpath(listViewDouble1.SelectedItems[0].Index, comboBox15.SelectedIndex);
            TimeSpan ts = DateTime.Now - dt;
            // When isdebug is set, the time showpath took is shown.
            if (isdebug)
                MessageBox.Show(ts.ToString());
        }

        private void comboBox15_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing comboBox15 redraws the selected row by re-running the selection handler.
            listViewDouble1_SelectedIndexChanged(null, null);
        }

        private void button17_Click(object sender, EventArgs e)
        {
            if (listViewDouble1.SelectedItems.Count > 0)
            {
                // After RemoveMatrixExpand the row is marked N, so selecting it no longer calls
                // showpath.
                int ind = listViewDouble1.SelectedItems[0].Index;
                RemoveMatrixExpand(ind);
                listViewDouble1.Items[ind].SubItems[1].Text = "N";
            }
        }
    }
}
