/*
 * Exports stored distance matrices to tab-separated text, and runs Mantel jobs on worker threads
 * while a timer tracks their progress. Each .bin file starts with three Int32 values: matrix
 * count, matrix size and header length. A UTF-8 block of row labels and matrix names follows, then
 * one record per matrix holding a calculated flag and num×num doubles. button5_Click loads every
 * input through getmatrix, which also checks that all files share X's labels. It then starts CPU
 * and CUDA threads with shared arrays and calls starttimer2. timer2_Tick shows the remaining time,
 * detects the end of a run and starts the next batch line.
 */
using System;

using System.Collections.Generic;



using System.Text;

using System.Windows.Forms;

using System.Threading;


using System.IO;

using Microsoft.Win32;



namespace 测绘截图

{
   public partial class Form1 : System.Windows.Forms.Form

   {



      /// <summary>
      /// Its SelectedIndex sets the row and column order that button7_Click uses when exporting.
      /// </summary>
      private System.Windows.Forms.ComboBox comboBox5;

      /// <summary>
      /// Its text is the base name for both the .bin input and the .txt output of button7_Click.
      /// </summary>
      private System.Windows.Forms.ComboBox comboBox6;



      /// <summary>
      /// Writes every matrix of one .bin file as a labelled tab-separated table, rows and columns
      /// reordered by the comboBox5 mode.
      /// </summary>
      private void button7_Click(object sender, EventArgs e)

      {

         string binfile = comboBox6.Text + ".bin";

         string filelabel = comboBox6.Text;

         string csvfile = comboBox6.Text + ".txt";

         // The output file is created before the input check, so a missing .bin still leaves an
         // empty .txt and truncates any old one.
         StreamWriter csv = new StreamWriter(new FileStream(csvfile, FileMode.Create, FileAccess.Write), System.Text.Encoding.UTF8);

         if (!File.Exists(binfile))

         {

            MessageBox.Show("File '" + binfile + "' not found.", "Error");

            csv.Close();

            return;

         }

         // FileShare.ReadWrite lets the file be read while another stream still has it open for
         // writing.
         BinaryReader sr = new BinaryReader(new FileStream(binfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

         int len = sr.ReadInt32();

         int num = sr.ReadInt32();

         // sl is the absolute offset of the first matrix record, and it also marks the end of the
         // label block.
         int sl = sr.ReadInt32();



         // The label block is sl - 12 bytes long, because the three Int32 header fields take 12
         // bytes.
         byte[] refname = sr.ReadBytes(sl - 12);

         // The first num lines are the row and column labels, and the next len lines are the
         // matrix names. Empty lines are dropped, so a blank label would shift every later index.
         string[] rr = System.Text.Encoding.UTF8.GetString(refname).Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

         for (int i = 0; i < len; i++)

         {

            // Each record is one flag byte plus num*num*8 bytes. With num = 3 a record is 73
            // bytes, so matrix i = 2 starts at sl + 146.
            sr.BaseStream.Position = sl + i * (num * num * 8 + 1);

            // The flag is written to the export but doesn't stop it, so uncalculated matrices are
            // exported as they are stored.
            bool calced = sr.ReadBoolean();

            csv.Write("Matrix ");

            csv.Write(filelabel);

            csv.Write(i + 1);

            csv.Write(": ");

            csv.Write(rr[num + i]);

            csv.Write("\tCalculated: " + (calced ? "Yes" : "No"));

            csv.Write("\r\n");

            byte[] vv = sr.ReadBytes(num * num * 8);

            double[,] val = new double[num, num];

            // BlockCopy fills the 2-D array in row-major order straight from the raw bytes, so
            // values keep the machine's byte order.
            Buffer.BlockCopy(vv, 0, val, 0, num * num * 8);



            List<string> row = new List<string>();

            // pq holds the stored label order and is the lookup list for oo.
            List<string> pq = new List<string>();

            int[] oo = new int[num];

            for (int j = 0; j < num; j++)

            {

               pq.Add(rr[j]);

            }

            // Mode 0, or no selection (-1), keeps the stored order, and mode 1 reverses it. Modes
            // 2 to 4 take labels from text boxes, which must supply at least num names.
            if (comboBox5.SelectedIndex <= 0)

            {

               for (int j = 0; j < num; j++)

               {

                  row.Add(rr[j]);

               }

            }

            else if (comboBox5.SelectedIndex == 1)

            {

               for (int j = 0; j < num; j++)

               {

                  row.Add(rr[num - 1 - j]);

               }

            }

            else if (comboBox5.SelectedIndex == 2)

            {

               // Mode 2 uses the first tab field of each non-empty line of textBox7, one label per
               // line.
               string[] xy = textBox7.Text.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

               for (int j = 0; j < num; j++)

               {

                  row.Add(xy[j].Split('\t')[0]);

               }

            }

            else if (comboBox5.SelectedIndex == 3)

            {

               // Mode 3 reads only the first line of textBox3 and skips its first tab field, like
               // the empty corner cell of a header row.
               string[] xy = textBox3.Text.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

               xy = xy[0].Split(new char[1] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

               for (int j = 0; j < num; j++)

               {

                  row.Add(xy[j + 1]);

               }

            }

            else if (comboBox5.SelectedIndex == 4)

            {

               // Mode 4 works like mode 3 but reads textBox4.
               string[] xy = textBox4.Text.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

               xy = xy[0].Split(new char[1] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

               for (int j = 0; j < num; j++)

               {

                  row.Add(xy[j + 1]);

               }

            }

            for (int j = 0; j < row.Count; j++)

            {

               // oo maps each output position to the stored index of that label. A label missing
               // from the file is reported and the export stops.
               oo[j] = pq.IndexOf(row[j]);
               if (oo[j] == -1) { sr.Close(); csv.Close(); MessageBox.Show("Population '" + row[j] + "' is not in '" + binfile + "'.", "Error"); return; }

            }

            // The header row starts with a tab so the corner cell above the row labels stays
            // empty.
            for (int j = 0; j < num; j++)

            {

               csv.Write("\t");

               csv.Write(row[j]);

            }

            csv.Write("\r\n");

            for (int j = 0; j < num; j++)

            {

               csv.Write(row[j]);

               csv.Write("\t");

               for (int k = 0; k < num; k++)

               {

                  // Rows and columns are both indexed through oo, so the matrix is permuted on
                  // both axes alike. decstr is the numeric format string.
                  csv.Write(val[oo[j], oo[k]].ToString(decstr));

                  csv.Write("\t");

               }

               csv.Write("\r\n");

            }

            // Flushing after each matrix writes the finished tables out before the next matrix is
            // read.
            csv.Flush();

         }

         sr.Close();

         csv.Close();

         MessageBox.Show("Done, outupt has been saved in '" + csvfile + "'.", "Done");

      }

      /// <summary>
      /// Call this before the workers start: it fixes the start time and zero baselines that
      /// timer2_Tick uses for its estimate.
      /// </summary>
      private void starttimer2()

      {

         timer2.Enabled = true;

         Time2Start = DateTime.Now;

         lastprogress = startprogress = 0;

      }



      /// <summary>
      /// Runs on the UI thread. It shows progress and remaining time, closes the run once it is
      /// done, and then starts the next line of the batch list in textBox10.
      /// </summary>
      private void timer2_Tick(object sender, EventArgs e)

      {

         // Value is only ever set within 0…Maximum here, because a value outside the range makes
         // the progress bar throw. Reaching Maximum ends the run below.
         if (progress >= 0 && progress <= toolStripProgressBar1.Maximum)

         {

            toolStripProgressBar1.Value = progress;

         }

         // The estimate is only updated when progress has moved past its last value, which also
         // keeps the divisor below above zero.
         if (progress > lastprogress && progress > startprogress)

         {

            lastprogress = progress;

            // Remaining time is (Maximum - progress) × elapsed / done. For example, Maximum 100,
            // progress 25 and 50 s elapsed give 75 × 50 / 25 = 150 s.
            TimeSpan ts = new TimeSpan((toolStripProgressBar1.Maximum - progress) * (DateTime.Now - Time2Start).Ticks / (progress - startprogress));

            int dd = ts.Days, hh = ts.Hours, mm = ts.Minutes, ss = ts.Seconds;

            // Only the two largest nonzero units are shown, so 150 s appears as "Rest Time: 2 m 30
            // s".
            if (dd + hh + mm == 0) toolStripLabel1.Text = "Rest Time: " + ss + " s";

            else if (dd + hh == 0) toolStripLabel1.Text = "Rest Time: " + mm + " m " + ss + " s";

            else if (dd == 0) toolStripLabel1.Text = "Rest Time: " + hh + " h " + mm + " m";

            else toolStripLabel1.Text = "Rest Time: " + dd + " d " + hh + " h";

         }

         bool donelist = false;

         // A full bar means every block was counted, so the UI is unlocked, the timer stops and
         // the Mantel library is freed and loaded again.
         if (toolStripProgressBar1.Value == toolStripProgressBar1.Maximum)

         {

            threads = null;

            tabControl1.Enabled = true;

            timer2.Enabled = false;

            toolStripLabel1.Text = "";

            ListBinFiles();

            donelist = true;

            FreeLibrary(MantelDll);

            LoadLibraryMantel(true);

         }

         else if (threads != null && threads[0].ThreadState == ThreadState.Stopped)

         {

            // The first thread has stopped, so the rest are checked too. The run counts as
            // finished only if all of them have stopped.
            bool finished = true;

            foreach (Thread th in threads)

            {

               if (th.ThreadState != ThreadState.Stopped)

               {

                  finished = false;

                  break;

               }

            }

            if (finished)

            {

               threads = null;

               // Forcing the bar to Maximum makes the display complete even if fewer blocks were
               // counted.
               toolStripProgressBar1.Value = toolStripProgressBar1.Maximum;

               tabControl1.Enabled = true;

               timer2.Enabled = false;

               toolStripLabel1.Text = "";

            }

            ListBinFiles();

            // Only a run whose threads have all stopped is done; the batch list waits for it.
            donelist = finished;

         }

         // isbatch == -2 means no batch is active. Otherwise it is the index of the last batch
         // line started, and it is incremented before use.
         if (donelist && isbatch != -2)

         {

            string[] bat = textBox10.Text.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Once the index passes the last line, the batch ends and returns to the idle -2
            // state.
            if ((++isbatch) >= bat.Length)

            {

               isbatch = -2;

               return;

            }

            if (bat[isbatch].ToLower() == "shutdown")

            {

               // "shutdown" schedules a shutdown after 30 seconds, and "hibernate" hibernates at
               // once. Both are matched without regard to case.
               startcmd("shutdown.exe", "/s /t 30");

               return;

            }

            if (bat[isbatch].ToLower() == "hibernate")

            {

               startcmd("shutdown.exe", "/h");

               return;

            }

            if (bat[isbatch].ToLower() == "landscape")

            {

               // "landscape" switches to tab 3 and runs the handler for button6.
               tabControl1.SelectedIndex = 3;

               button4_Click(button6, null);

               return;

            }

            // Any other line is a comma-separated list of up to 12 input names, filled in order
            // into the Mantel tab's combo boxes and then run.
            tabControl1.SelectedIndex = 5;

            {

               int i = 0;

               string[] text = bat[isbatch].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

               // The order of these calls fixes which position in the batch line sets which box.
               // Missing trailing fields clear the box.
               SelectComboBox(comboBox2, text, i++);

               SelectComboBox(comboBox3, text, i++);

               SelectComboBox(comboBox4, text, i++);

               SelectComboBox(comboBox16, text, i++);

               SelectComboBox(comboBox18, text, i++);

               SelectComboBox(comboBox10, text, i++);

               SelectComboBox(comboBox17, text, i++);

               SelectComboBox(comboBox11, text, i++);

               SelectComboBox(comboBox19, text, i++);

               SelectComboBox(comboBox12, text, i++);

               SelectComboBox(comboBox20, text, i++);

               SelectComboBox(comboBox21, text, i++);

               // button5_Click chooses its mode from the sender's Text ("Continue", "Test" or
               // other), so button10's caption sets how batch jobs run.
               button5_Click(button10, null);

            }

         }

      }

      /// <summary>
      /// Sets b.Text to text[id], or to an empty string when the line has fewer fields.
      /// </summary>
      void SelectComboBox(ComboBox b, string[] text, int id)

      {

         if (id < text.Length) b.Text = text[id];

         else b.Text = "";

      }



      /// <summary>
      /// Shuffles xseq into a random permutation of 0..Count-1. The old contents are overwritten
      /// and only the count is used.
      /// </summary>
      private void randseq(List<int> xseq, Random rnd)

      {

         int ll = xseq.Count;

         for (int i = 0; i < ll; i++)

         {

            // A random key sits in the high 16 bits and the index in the low 16 bits. Keys below
            // 32767 keep every value positive, so the sort orders by key and breaks ties by index.
            xseq[i] = (rnd.Next(0, 32767) << 16) | i;

         }

         // Example with 3 items and keys 500, 20, 500: values sort to indices 1, 0, 2. The low 16
         // bits limit this to at most 65536 items.
         xseq.Sort();

         for (int i = 0; i < ll; i++)

         {

            // Masking off the key leaves only the shuffled index.
            xseq[i] &= 65535;

         }

      }



      /// <summary>
      /// Loads all matrices of a .bin file, or returns null when the file is missing, its labels
      /// differ from refname, or any matrix is not calculated.
      /// </summary>
      private double[][,] getmatrix(string file, out string[] name, ref string refname)

      {

         if (!File.Exists(file))

         {

            name = null;

            return null;

         }

         BinaryReader sr = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

         // Same header layout as in button7_Click: matrix count, matrix size and record start
         // offset.
         int bnum = sr.ReadInt32();

         int num = sr.ReadInt32();

         int sl = sr.ReadInt32();



         byte[] refname2 = sr.ReadBytes(sl - 12);

         string[] rr = System.Text.Encoding.UTF8.GetString(refname2).Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

         double[][,] val = new double[bnum][,];

         name = new string[bnum];

         for (int i = 0; i < bnum; i++)

         {

            // Names are set before the label check, so they are filled even when the call later
            // returns null.
            name[i] = rr[num + i];

         }

         // The first call with refname null takes the file's own concatenated labels as the
         // reference, so later calls are checked against it.
         if (refname == null)

         {

            refname = "";

            for (int i = 0; i < num; i++)

            {

               refname += rr[i];

            }

         }

         string st2 = "";

         for (int i = 0; i < num; i++)

         {

            st2 += rr[i];

         }

         // A label mismatch rejects the whole file before any matrix data is read.
         if (refname != st2)

         {

            sr.Close();

            return null;

         }

         for (int i = 0; i < bnum; i++)

         {

            val[i] = new double[num, num];

            sr.BaseStream.Position = sl + i * (num * num * 8 + 1);

            // A single uncalculated matrix makes the whole file fail, so callers see null rather
            // than a partial set.
            if (!sr.ReadBoolean())

            {

               sr.Close();

               return null;

            }

            byte[] vv = sr.ReadBytes(num * num * 8);

            // Each matrix gets its own array, filled row-major from its record.
            Buffer.BlockCopy(vv, 0, val[i], 0, num * num * 8);

         }

         sr.Close();

         return val;

      }



      /// <summary>
      /// Collects the inputs, checks that all files agree, names the output, reads back finished
      /// entries when continuing, then starts CPU and CUDA worker threads.
      /// </summary>
      private void button5_Click(object sender, EventArgs e)

      {

         SaveSettings(null, null);

         // Both random generators are seeded before any worker starts.
         srand_SSE(); srand_CUDA();



         double[][,] matrixX = null;

         double[][,] matrixY = null;

         double[][,] matrixZe = null;

         double[][,] matrixZp = null;

         double[][,] matrixZg = null;

         double[][,] matrixXe = null;

         double[][,] matrixXp = null;

         double[][,] matrixXg = null;

         double[][,] matrixYe = null;

         double[][,] matrixYp = null;

         double[][,] matrixYg = null;

         double[][,] matrixC = null;

         double[][,] matrixA = null;

         string[] namex = null; string[] namey = null; string[] nameze = null; string[] namezp = null; string[] namezg = null;

         string[] namexe = null; string[] namexp = null; string[] namexg = null; string[] nameye = null; string[] nameyp = null; string[] nameyg = null;

         string[] nameC = null;

         string[] nameA = null;

         int[] groups = null;

         string inx = comboBox2.Text;

         string iny = comboBox3.Text;

         string inze = "";

         string inzp = "";

         string inzg = "";

         string inxe = "";

         string inxp = "";

         string inxg = "";

         string inye = "";

         string inyp = "";

         string inyg = "";

         string inC = "";

         string inA = "";

         tabControl1.Enabled = false;

         // refname starts null, so the X file sets the reference labels. Every later getmatrix
         // call must match them.
         string refname = null;

         matrixX = getmatrix(inx + ".bin", out namex, ref refname); if (matrixX == null) { MessageBox.Show("All matrices in '" + inx + ".bin' should be calculated first.", "Error"); tabControl1.Enabled = true; return; }
         // Optional group sizes split the rows of X. Example with 10 rows: "3 4" gives 3,4 plus
         // the remaining 3, so groups = {3,4,3} and groupsuffix = ".(3,4,3)". "8 5" caps the 5 to 2 and stops,
         // giving {8,2}. A non-numeric entry makes int.Parse throw.
         string[] sizes = textBox12.Text.Split(new char[3] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
         string groupsuffix = "";
         if (sizes.Length > 0)
         {
            int smX = matrixX[0].GetLength(0);
            List<int> toadd = new List<int>();
            for (int i = 0; i < sizes.Length; i++)
            {
               int len = int.Parse(sizes[i]);
               if (len > smX) len = smX;
               toadd.Add(len);
               smX -= len;
               groupsuffix += len + ",";
               if (smX == 0) break;
            }
            if (smX > 0)
            {
               groupsuffix += smX + ",";
               toadd.Add(smX);
            }
            groups = toadd.ToArray();
            groupsuffix = ".(" + groupsuffix.Substring(0, groupsuffix.Length - 1) + ")";
         }
         // Up to ten optional inputs are collected from the combo boxes, ignoring empty ones.
         List<string> keys = new List<string>();
         if (comboBox4.Text != "") keys.Add(comboBox4.Text);
         if (comboBox9.Text != "") keys.Add(comboBox9.Text);
         if (comboBox10.Text != "") keys.Add(comboBox10.Text);
         if (comboBox11.Text != "") keys.Add(comboBox11.Text);
         if (comboBox12.Text != "") keys.Add(comboBox12.Text);
         if (comboBox16.Text != "") keys.Add(comboBox16.Text);
         if (comboBox17.Text != "") keys.Add(comboBox17.Text);
         if (comboBox18.Text != "") keys.Add(comboBox18.Text);
         if (comboBox19.Text != "") keys.Add(comboBox19.Text);
         if (comboBox20.Text != "") keys.Add(comboBox20.Text);
         inA = comboBox21.Text;
         // The keys are sorted, so each input's role (ze, zp, zg, xe …, C) follows alphabetical
         // order, not the box it was typed into.
         keys.Sort();

         switch (keys.Count)
         {
            case 1: inze = keys[0]; break;
            case 2: inze = keys[0]; inzp = keys[1]; break;
            case 3: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; break;
            case 4: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; break;
            case 5: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; inxp = keys[4]; break;
            case 6: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; inxp = keys[4]; inxg = keys[5]; break;
            case 7: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; inxp = keys[4]; inxg = keys[5]; inye = keys[6]; break;
            case 8: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; inxp = keys[4]; inxg = keys[5]; inye = keys[6]; inyp = keys[7]; break;
            case 9: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; inxp = keys[4]; inxg = keys[5]; inye = keys[6]; inyp = keys[7]; inyg = keys[8]; break;
            case 10: inze = keys[0]; inzp = keys[1]; inzg = keys[2]; inxe = keys[3]; inxp = keys[4]; inxg = keys[5]; inye = keys[6]; inyp = keys[7]; inyg = keys[8]; inC = keys[9]; break;
         }
         // Example: X "A", Y "B", one key "K", no A and groups {3,4,3} give "mantel
         // AB.K.(3,4,3).txt".
         string outfile = "mantel " + inx + iny + (inze == "" ? "" : ("." + inze + inzp + inzg + inxe + inxp + inxg + inye + inyp + inyg + inC)) +
            (inA == "" ? "" : ("." + inA)) + groupsuffix + ".txt";
         // Outside Continue mode an existing output file must be cleared through BatchDelete, and
         // a false result cancels the run.
         if (((Button)sender).Text != "Continue" && File.Exists(outfile) && !BatchDelete(outfile))
         {
            tabControl1.Enabled = true;
            return;
         }
         // Y is loaded only after the output-name check, and getmatrix also compares its labels
         // against X.
         matrixY = getmatrix(iny + ".bin", out namey, ref refname); if (matrixY == null) { MessageBox.Show("All matrices in '" + iny + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inx == "" || iny == "") { tabControl1.Enabled = true; return; }
         // An unused input becomes a one-element array holding null. Its length of 1 leaves the
         // block products below unchanged.
         if (inze != "")
         {
            matrixZe = getmatrix(inze + ".bin", out nameze, ref refname);
         }
         else matrixZe = new double[1][,];
         if (matrixZe == null) { MessageBox.Show("All matrices in '" + inze + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inzp != "")
         {
            matrixZp = getmatrix(inzp + ".bin", out namezp, ref refname);
         }
         else matrixZp = new double[1][,];
         if (matrixZp == null) { MessageBox.Show("All matrices in '" + inzp + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inzg != "")
         {
            matrixZg = getmatrix(inzg + ".bin", out namezg, ref refname);
         }
         else matrixZg = new double[1][,];
         if (matrixZg == null) { MessageBox.Show("All matrices in '" + inzg + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inxe != "")
         {
            matrixXe = getmatrix(inxe + ".bin", out namexe, ref refname);
         }
         else matrixXe = new double[1][,];
         if (matrixXe == null) { MessageBox.Show("All matrices in '" + inxe + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inxp != "")
         {
            matrixXp = getmatrix(inxp + ".bin", out namexp, ref refname);
         }
         else matrixXp = new double[1][,];
         if (matrixXp == null) { MessageBox.Show("All matrices in '" + inxp + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inxg != "")
         {
            matrixXg = getmatrix(inxg + ".bin", out namexg, ref refname);
         }
         else matrixXg = new double[1][,];
         if (matrixXg == null) { MessageBox.Show("All matrices in '" + inxg + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inye != "")
         {
            matrixYe = getmatrix(inye + ".bin", out nameye, ref refname);
         }
         else matrixYe = new double[1][,];
         if (matrixYe == null) { MessageBox.Show("All matrices in '" + inye + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inyp != "")
         {
            matrixYp = getmatrix(inyp + ".bin", out nameyp, ref refname);
         }
         else matrixYp = new double[1][,];
         if (matrixYp == null) { MessageBox.Show("All matrices in '" + inyp + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inyg != "")
         {
            matrixYg = getmatrix(inyg + ".bin", out nameyg, ref refname);
         }
         else matrixYg = new double[1][,];
         if (matrixYg == null) { MessageBox.Show("All matrices in '" + inyg + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inC != "")
         {
            matrixC = getmatrix(inC + ".bin", out nameC, ref refname);
         }
         else matrixC = new double[1][,];
         if (matrixC == null) { MessageBox.Show("All matrices in '" + inC + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         if (inA != "")
         {
            matrixA = getmatrix(inA + ".bin", out nameA, ref refname);
         }
         else matrixA = new double[1][,];
         if (matrixA == null) { MessageBox.Show("All matrices in '" + inA + ".bin' should be calculated first, or the row/column header of the matrix is different from the X.", "Error"); tabControl1.Enabled = true; return; }
         // The two permutation bounds may be entered in either order, and a non-numeric entry
         // makes int.Parse throw.
         int minperm = Math.Min(int.Parse(comboBox1.Text), int.Parse(comboBox13.Text));
         int maxperm = Math.Max(int.Parse(comboBox1.Text), int.Parse(comboBox13.Text));
         int permstep = int.Parse(comboBox14.Text);
         // Blocks range over the first seven inputs only. For example, 2 X and 3 Y matrices with
         // the rest single give 6 blocks.
         int blockcount = matrixX.Length * matrixY.Length * matrixZe.Length * matrixZp.Length * matrixZg.Length * matrixXe.Length * matrixXp.Length;
         // The range from numericUpDown7 to numericUpDown8 is clamped to blockcount. With 6
         // blocks, 2..10 becomes 2..6, so 5 blocks fill the progress bar.
         int beg = (int)numericUpDown7.Value < blockcount ? (int)numericUpDown7.Value : blockcount;
         int end = (int)numericUpDown8.Value > blockcount ? blockcount : (int)numericUpDown8.Value;
         blockcount = end - beg + 1;

         toolStripProgressBar1.Maximum = blockcount;
         listView2.Items.Clear();
         progress = 0;
         // num counts every combination of the twelve inputs (A excluded) and sizes both the
         // calced and used flag arrays.
         int num = matrixX.Length * matrixY.Length * matrixZe.Length * matrixZp.Length * matrixZg.Length * matrixXe.Length * matrixXp.Length * matrixXg.Length * matrixYe.Length * matrixYp.Length * matrixYg.Length * matrixC.Length;

         calced = new bool[num];
         // Test mode always goes through BatchDelete, even when no output file exists yet.
         if (((Button)sender).Text == "Test" && !BatchDelete(outfile)) { tabControl1.Enabled = true; return; }
         // In Continue mode each line whose first field is an integer i marks entry i as already
         // done, stored at calced[i - 1].
         if (((Button)sender).Text == "Continue" && File.Exists(outfile))
         {
            StreamReader r = new StreamReader(new FileStream(outfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            while (!r.EndOfStream)
            {
               string s = r.ReadLine();
               string[] g = s.Split(new char[] { '\t' }, StringSplitOptions.None);
               int i;
               // A blank or broken line (such as one cut short) marks nothing.
               if (!int.TryParse(g[0], out i)) continue;
               // An index above num means the inputs changed since the file was written, so all
               // marks are cleared and reading stops.
               if (i > calced.Length)
               {
                  MessageBox.Show("Number of entrys that already calculated exceed expected! The input matrices have been changed. The continue function is now disabled. ", "Warning");
                  calced = new bool[num];
                  break;
               }
               calced[i - 1] = true;
            }
            r.Close();
         }
         int nThread = (int)numericUpDown6.Value;
         List<int> cudaN = new List<int>();
         List<int> cudax = new List<int>();
         List<int> cudan = new List<int>();
         List<int> cudatype = new List<int>();
         // textBox11 holds triples (x, n, type), one per entry of toolStripComboBox1. A triple is
         // used only when x and n are both positive.
         string[] cudas = textBox11.Text.Split(new char[] { ',', ' ', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);

         for (int i = 0; i < toolStripComboBox1.Items.Count * 3 && i < cudas.Length; i += 3)
         {
            if (int.Parse(cudas[i]) > 0 && int.Parse(cudas[i + 1]) > 0)
            {
               // The device number is the integer before ":" in the entry text, minus one. For
               // example, "2: …" with "64 128 1" gives device 1, x 64, n 128, type 1.
               cudaN.Add(int.Parse(toolStripComboBox1.Items[i / 3].ToString().Substring(0, toolStripComboBox1.Items[i / 3].ToString().IndexOf(":"))) - 1);
               cudax.Add(int.Parse(cudas[i]));
               cudan.Add(int.Parse(cudas[i + 1]));
               cudatype.Add(int.Parse(cudas[i + 2]));
            }
         }
         // The thread list holds CPU workers first, then CUDA workers. timer2_Tick checks these
         // threads to detect the end of the run.
         threads = new Thread[nThread + cudan.Count];
         // The timer starts before the threads, so progress is measured from zero at this moment.
         starttimer2();
         // One used array is shared by every worker thread.
         bool[] used = new bool[num];
         for (int i = 0; i < nThread; i++)
         {
            // Background threads don't keep the process alive after the form closes.
            threads[i] = new Thread(processmantel);
            threads[i].IsBackground = true;
            // The workers unpack these parameters by position, so their order must match
            // processmantel. The total thread count and the Continue flag are passed as well.
            threads[i].Start(new object[]
            {
               i,matrixX,matrixY,matrixZe,matrixZp,matrixZg,matrixXe,matrixXp,matrixXg,matrixYe,matrixYp,matrixYg,matrixC,inx,iny,inze,inzp,inzg,inxe,inxp,inxg,inye,inyp,inyg,inC,
               namex,namey,nameze,namezp,namezg,namexe,namexp,namexg,nameye,nameyp,nameyg,nameC,
               minperm,maxperm,permstep,blockcount,nThread+cudan.Count,
               ((Button)sender).Text=="Continue",
               outfile,used,matrixA,inA,nameA,groups
            });
         }
         for (int i = 0; i < cudan.Count; i++)
         {
            // Each CUDA worker gets its own index from 0, and its parameters follow the same
            // layout.
            threads[nThread + i] = new Thread(processmantel_CUDA);
            threads[nThread + i].IsBackground = true;
            // The device number, x, n and type sit before matrixA here, so this array differs from
            // the CPU layout from outfile/used onward.
            threads[nThread + i].Start(new object[]
            {
               i,matrixX,matrixY,matrixZe,matrixZp,matrixZg,matrixXe,matrixXp,matrixXg,matrixYe,matrixYp,matrixYg,matrixC,inx,iny,inze,inzp,inzg,inxe,inxp,inxg,inye,inyp,inyg,inC,
               namex,namey,nameze,namezp,namezg,namexe,namexp,namexg,nameye,nameyp,nameyg,nameC,
               minperm,maxperm,permstep,blockcount,nThread+cudan.Count,
               ((Button)sender).Text=="Continue",
               outfile,used,cudaN[i],cudax[i],cudan[i],cudatype[i],matrixA,inA,nameA,groups
            });
         }

      }

   }

}
