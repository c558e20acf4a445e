/*
 * Reads a Mantel test results file chosen from the form's combo boxes and reports a Bonferroni
 * summary together with each factor's share of the evidence. The first handler builds the file
 * name from sorted matrix names, reads the file twice (once to count lines, once to parse them)
 * and hands the parsed arrays to bonferroni. The second handler overwrites "mantel DG.L.txt" with
 * many copies of its own content. The third handler puts the form into a batch state and runs the
 * timer2_Tick handler once directly.
 */
namespace 测绘截图
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public partial class Form1 : Form
    {
        private void button18_Click(object sender, EventArgs e)
        {
            this.SaveSettings(null, null);
            string inx = this.comboBox2.Text;
            string iny = this.comboBox3.Text;
            string matrixstr1 = "";
            string matrixstr2 = "";
            string matrixstr3 = "";
            string matrixstr4 = "";
            string matrixstr5 = "";
            string matrixstr6 = "";
            string matrixstr7 = "";
            string matrixstr8 = "";
            string matrixstr9 = "";
            string matrixstr10 = "";
            // Empty combo boxes are skipped, so the list holds from zero to ten matrix names.
            List<string> matrixs = new List<string>();
            if (this.comboBox4.Text != "")
            {
                matrixs.Add(this.comboBox4.Text);
            }
            if (this.comboBox9.Text != "")
            {
                matrixs.Add(this.comboBox9.Text);
            }
            if (this.comboBox10.Text != "")
            {
                matrixs.Add(this.comboBox10.Text);
            }
            if (this.comboBox11.Text != "")
            {
                matrixs.Add(this.comboBox11.Text);
            }
            if (this.comboBox12.Text != "")
            {
                matrixs.Add(this.comboBox12.Text);
            }
            if (this.comboBox16.Text != "")
            {
                matrixs.Add(this.comboBox16.Text);
            }
            if (this.comboBox17.Text != "")
            {
                matrixs.Add(this.comboBox17.Text);
            }
            if (this.comboBox18.Text != "")
            {
                matrixs.Add(this.comboBox18.Text);
            }
            if (this.comboBox19.Text != "")
            {
                matrixs.Add(this.comboBox19.Text);
            }
            if (this.comboBox20.Text != "")
            {
                matrixs.Add(this.comboBox20.Text);
            }
            // Sorting makes the file name independent of which boxes were used: "B" in comboBox4
            // and "A" in comboBox9 both give ".AB".
            matrixs.Sort();
            switch (matrixs.Count)
            {
                case 1:
                    matrixstr1 = matrixs[0];
                    break;

                case 2:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    break;

                case 3:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    break;

                case 4:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    break;

                case 5:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    matrixstr5 = matrixs[4];
                    break;

                case 6:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    matrixstr5 = matrixs[4];
                    matrixstr6 = matrixs[5];
                    break;

                case 7:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    matrixstr5 = matrixs[4];
                    matrixstr6 = matrixs[5];
                    matrixstr7 = matrixs[6];
                    break;

                case 8:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    matrixstr5 = matrixs[4];
                    matrixstr6 = matrixs[5];
                    matrixstr7 = matrixs[6];
                    matrixstr8 = matrixs[7];
                    break;

                case 9:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    matrixstr5 = matrixs[4];
                    matrixstr6 = matrixs[5];
                    matrixstr7 = matrixs[6];
                    matrixstr8 = matrixs[7];
                    matrixstr9 = matrixs[8];
                    break;

                case 10:
                    matrixstr1 = matrixs[0];
                    matrixstr2 = matrixs[1];
                    matrixstr3 = matrixs[2];
                    matrixstr4 = matrixs[3];
                    matrixstr5 = matrixs[4];
                    matrixstr6 = matrixs[5];
                    matrixstr7 = matrixs[6];
                    matrixstr8 = matrixs[7];
                    matrixstr9 = matrixs[8];
                    matrixstr10 = matrixs[9];
                    break;
            }
            // With inx "X", iny "Y" and matrices A and B the name is "mantel XY.AB.txt". With no
            // matrices, matrixstr1 stays empty and the dot is dropped, giving "mantel XY.txt". The
            // path is relative, so it resolves against the current working directory.
            string fileName = "mantel " + inx + iny + ((matrixstr1 == "") ? "" : ("." + matrixstr1 + matrixstr2 + matrixstr3 + matrixstr4 + matrixstr5 + matrixstr6 + matrixstr7 + matrixstr8 + matrixstr9 + matrixstr10)) + ".txt";
            if (!File.Exists(fileName))
            {
                MessageBox.Show("Mantel tests results file '" + fileName + "' doesn't exist.", "Error");
            }
            else
            {
                // FileShare.ReadWrite allows the file to be opened even while another process has
                // it open for writing.
                StreamReader sr = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
                // This first pass only counts lines, so that the per-line arrays below can be
                // sized exactly.
                int lines = 0;
                while (!sr.EndOfStream)
                {
                    sr.ReadLine();
                    lines++;
                }
                // A zero count would leave the arrays empty and break the indexing of sid[0] and
                // maxNulls[lines - 1] below.
                if (lines == 0)
                {
                    sr.Close();
                    MessageBox.Show("Mantel tests results file '" + fileName + "' is empty.", "Error");
                    return;
                }
                // Rewinds the stream for the second, parsing pass.
                sr.BaseStream.Position = 0L;
                // The factor names for inx fix how many statistics are read from each line and how
                // many shares are reported.
                string[] sua = GetMatrixFactorName(inx);
                double[] ws = new double[sua.Length];
                double[] statistics = new double[sua.Length];
                double[] p = new double[lines];
                double[] r = new double[lines];
                double[] r2 = new double[lines];
                int[] sid = new int[lines];
                int count = 0;
                while (!sr.EndOfStream)
                {
                    string readline = sr.ReadLine();
                    string[] split = readline.Split('\t');
                    // Removes a leading U+FEFF byte-order mark from the id field so that int.Parse
                    // accepts it.
                    if (split[0][0] == '\ufeff')
                    {
                        sid[count] = int.Parse(split[0].Substring(1));
                    }
                    else
                    {
                        sid[count] = int.Parse(split[0]);
                    }
                    // Tab-separated columns are fixed: id, r, p, r2, then the factor statistics
                    // field.
                    r[count] = double.Parse(split[1]);
                    p[count] = double.Parse(split[2]);
                    r2[count] = double.Parse(split[3]);
                    // Splitting on both ':' and ',' leaves whatever precedes the first colon in
                    // temp[0], so the statistics start at temp[1]. For example, "x:1,3" yields the
                    // statistics 1 and 3.
                    string[] temp = split[4].Split(':', ',');
                    // Starting at 1E-100 keeps the division below defined when every statistic on
                    // a line is zero; that line then adds 0 to every factor.
                    double sumwi = 1E-100;
                    for (int i = 0; i < statistics.Length; i++)
                    {
                        statistics[i] = double.Parse(temp[i + 1]);
                        sumwi += statistics[i];
                    }
                    for (int i = 0; i < ws.Length; i++)
                    {
                        // Each line adds -ln(p) to the factors in proportion to their statistics.
                        // For example, p = 0.5 with statistics 1 and 3 gives -ln 0.5 ≈ 0.693,
                        // split as 0.173 and 0.520.
                        ws[i] += (-Math.Log(p[count]) * statistics[i]) / sumwi;
                    }
                    count++;
                }
                sr.Close();
                int[] maxNulls = new int[lines];
                maxNulls[lines - 1] = lines;
                for (int i = lines - 2; i >= 0; i--)
                {
                    if (p[i] == p[i + 1])
                    {
                        maxNulls[i] = maxNulls[i + 1];
                    }
                }
                double sumWs = 0.0;
                foreach (double wi in ws)
                {
                    sumWs += wi;
                }
                // Normalizes the accumulated weights so that they sum to 1; 0.173 and 0.520 become
                // 0.25 and 0.75. If every p is 1, each -ln(p) is 0, sumWs is 0 and the shares come
                // out as NaN.
                for (int i = 0; i < ws.Length; i++)
                {
                    ws[i] /= sumWs;
                }
                int nsigpos = 0;
                int nsigneg = 0;
                int nnsig = 0;
                // The alpha text is parsed with the current culture, and non-numeric text throws a
                // FormatException.
                double alpha = double.Parse(this.comboBox8.Text);
                PR consMaxSigR = new PR(sid[0], r[0], p[0], r2[0]);
                PR consMaxSigR2 = new PR(sid[0], r[0], p[0], r2[0]);
                // The counts and the two PR results come back through out parameters and replace
                // the values assigned just above. A null PR is shown as empty text in the message.
                this.bonferroni(sid, r, p, r2, alpha, out nsigpos, out nsigneg, out nnsig, out consMaxSigR, out consMaxSigR2);
                // {0} is alpha, {1} to {3} are the counts of negative, zero and positive r, {4} is
                // the total line count, and {5} and {6} are the PR texts. The per-factor lines are
                // appended after the final heading.
                string message = "Max significant R: \r\n{5}\r\nMax significant R2: \r\n{6}\r\nBonferroni adjust with alpha={0}\r\n  #total={4}\r\n  #(r < 0)={1}\r\n  #(r = 0)={2}\r\n  #(r > 0)={3}\r\n\r\nContribution of each factor (w*i)";
                message = string.Format(message, new object[] { alpha, nsigneg, nnsig, nsigpos, lines, (consMaxSigR == null) ? "" : consMaxSigR.ToString(decstr), (consMaxSigR2 == null) ? "" : consMaxSigR2.ToString(decstr) });
                for (int i = 0; i < sua.Length; i++)
                {
                    message = message + "\r\n  " + sua[i] + ": " + ws[i].ToString(decstr);
                }
                MessageBox.Show(message, "Results");
            }
        }

        private void button19_Click(object sender, EventArgs e)
        {
            // The whole file is read into memory before the writer opens it with FileMode.Create,
            // which truncates the file. Reversing these two steps would lose the content.
            byte[] bytes = File.ReadAllBytes("mantel DG.L.txt");
            BinaryWriter bw = new BinaryWriter(new FileStream("mantel DG.L.txt", FileMode.Create, FileAccess.Write));
            // Writes the original bytes 0xaf (175) times, so the file ends up 175 times its
            // previous length.
            for (int i = 0; i < 0xaf; i++)
            {
                bw.Write(bytes);
            }
            bw.Close();
        }

        private void button20_Click(object sender, EventArgs e)
        {
            this.isbatch = -1;
            this.tabControl1.Enabled = false;
            this.progress = 1;
            // The order of these three assignments matters: Value is reset first, then Maximum is
            // set, then Value is set to 1. Setting Value to 1 while Maximum is still below 1 would
            // throw ArgumentOutOfRangeException, and this order makes the bar show full.
            this.toolStripProgressBar1.Value = 0;
            this.toolStripProgressBar1.Maximum = 1;
            this.toolStripProgressBar1.Value = 1;
            // Calls the timer handler directly with null arguments instead of waiting for the
            // timer to fire.
            this.timer2_Tick(null, null);
        }

        /// <summary>
        /// Disposes the designer's component container only on an explicit dispose; base.Dispose
        /// then releases the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
