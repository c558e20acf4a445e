/*
 * Reads landscape-layer definitions from a text box, loads each GeoTIFF raster and turns its raw
 * cell values into resistance values by a gaussian, sine/cosine or piecewise-linear rule. It then
 * maps sample coordinates onto raster pixels and starts background worker threads. The click
 * handler validates input step by step; on each failure it shows a message box and re-enables
 * tabControl1 before returning. Layers must match the first raster's dimensions and are sorted by
 * name; that order is used both for the names given to CreateMatrixFile and for the raster bytes
 * written into "L.bin". A "Preview" click runs previewlandscape on one thread, while any other
 * caption runs processlandscape on several threads over a chosen range of landscapeparvn entries,
 * all sharing one bool array.
 */
using System;
using System.IO;
using System.Windows.Forms;
using OSGeo.GDAL;
using System.Threading;
using System.Collections.Generic;

namespace 测绘截图
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One handler serves several buttons, told apart by caption. "Preview" needs a selected
        /// matrix and runs a single preview thread, and "Compile" rebuilds L.bin even when it
        /// exists. Every validation failure re-enables tabControl1 before returning, but on the
        /// success path it stays disabled after the threads start.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            SaveSettings(null, null);
            // The run stops here, before any parsing, when BatchDelete reports failure for the old
            // "mantel *L*.txt" outputs.
            if (!BatchDelete("mantel *L*.txt")) return;
            if (((Button)sender).Text == "Preview")
            {
                if (listViewDouble1.SelectedItems.Count == 0)
                {
                    MessageBox.Show("Please select a matrix below.");
                    return;
                }
            }
            tabControl1.Enabled = false;
            List<barrier> barriers = new List<barrier>();
            int IX = -1;
            int IY = -1;
            // Each layer definition ends with ");", so splitting on it gives one block per layer.
            // Tabs are removed first so they cannot end up inside keys or values.
            string[] temp = textBox5.Text.Replace("\t", "").Split(new string[] { ");" }, StringSplitOptions.RemoveEmptyEntries);
            if (Array.FindAll(temp, b => b.Trim() != "").Length == 0)
            {
                MessageBox.Show("At least one landscape layer should be included. ", "Error");
                tabControl1.Enabled = true;
                return;
            }
            foreach (string s in temp)
            {
                // A blank block (a line break after the last ");") is no layer.
                if (s.Trim() == "") continue;
                barrier tbarrier = new barrier();
                string[] bs = s.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The header's last character is dropped (e.g. the "(" of "Linear(") and the rest
                // is lowercased, giving "linear". Because "type" is stored first, a parameter line
                // named type is rejected as a duplicate.
                tbarrier.pars["type"] = bs[0].ToLower().Substring(0, bs[0].Length - 1);
                for (int i = 1; i < bs.Length; i++)
                {
                    // On every line but the last, j walks back to the final comma, which is the
                    // line separator. Commas inside a value survive because only the last one is
                    // cut: for "xrange=[0,5]," j stops at 12, giving "xrange=[0,5]".
                    int j = bs[i].Length - 1;
                    for (; i != bs.Length - 1 && bs[i][j] != ',' && j > 0; j--) ;
                    // The scan loop never runs on the last line, which has no trailing comma. j is
                    // still Length-1 there, so adding 1 takes the whole line.
                    if (i == bs.Length - 1) j++;
                    // j reaching 0 means a non-last line had no separator comma, or had it only in
                    // the first position.
                    if (j == 0)
                    {
                        MessageBox.Show(string.Format("Error reading parameters '{0}', number of ',' should be one.",bs[i]),"Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                    // RemoveEmptyEntries lets "a==b" still split into two parts, while "a=" gives
                    // only one part and is rejected below.
                    string[] pars = bs[i].Substring(0, j).Split(new char[]{'='},StringSplitOptions.RemoveEmptyEntries);
                    if (pars.Length != 2)
                    {
                        MessageBox.Show(string.Format("Error reading parameters '{0}', number of '=' should be one.", bs[i]), "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                    if (tbarrier.pars.ContainsKey(pars[0].ToLower()))
                    {
                        MessageBox.Show(string.Format("Duplicate parameters '{0}' found.", pars[0]), "Error");
                        tabControl1.Enabled = true;
                        return;
                    }
                    // Keys and values are both lowercased, so the file path and the type and
                    // function names are handled in lowercase from here on.
                    tbarrier.pars[pars[0].ToLower()] = pars[1].ToLower();
                }
                if (!File.Exists(tbarrier.pars["file"])) { MessageBox.Show(string.Format("File '{0}' not found.", tbarrier.pars["file"]), "Error"); tabControl1.Enabled = true; return;}
                // The layer name is the path up to ".tif", or the whole path when it has none. It
                // is used later for sorting and for the duplicate check.
                tbarrier.name = tbarrier.pars["file"].IndexOf(".tif") < 0 ? tbarrier.pars["file"] : tbarrier.pars["file"].Substring(0, tbarrier.pars["file"].IndexOf(".tif"));
                // A null result from ReadTiff ends the run; the UI is simply re-enabled.
                tbarrier.mat2 = ReadTiff(tbarrier.pars["file"]);
                if (tbarrier.mat2 == null) { tabControl1.Enabled = true; return; }
                // The first layer fixes IX, the length of dimension 0 (rows, the y axis), and IY,
                // dimension 1 (columns, the x axis). Every later layer must match both.
                if (IX == -1) { IX = tbarrier.mat2.GetLength(0); IY = tbarrier.mat2.GetLength(1); }
                if (tbarrier.mat2.GetLength(0) != IX || tbarrier.mat2.GetLength(1) != IY)
                { MessageBox.Show(string.Format("Dimension of file '{0}' does not equal to the first image.", tbarrier.pars["file"]), "Error"); tabControl1.Enabled = true; return; }
                if (!tbarrier.pars.ContainsKey("weight"))
                { 
                    MessageBox.Show(string.Format("Weight of file '{0}' not found, a defulat value 1 is used.", tbarrier.pars["file"]), "Warning");
                    tbarrier.weights = new List<double>() { 1 };
                }
                else
                {
                    tbarrier.weights = new List<double>();
                    // A weight may be a single number or a bracketed list. After the non-negative
                    // check the values are kept in ascending order.
                    string tweight = tbarrier.pars["weight"].Replace("[", "").Replace("]", "");
                    foreach (string tx in tweight.Split(new char[] { ','},StringSplitOptions.RemoveEmptyEntries))
                    {
                        tbarrier.weights.Add(double.Parse(tx));
                    }
                    foreach (double tx in tbarrier.weights) { if (tx < 0) { MessageBox.Show("Weight should be non-negative.", "Error"); tabControl1.Enabled = true; return; } }
                    tbarrier.weights.Sort();
                }
                if (!tbarrier.pars.ContainsKey("xrange"))
                { 
                    // Without xrange the limits become ±1e30, so no cell is clipped. Cells outside
                    // xrange are set to 0 by every transform below.
                    MessageBox.Show(string.Format("xrange of file '{0}' not found, a defulat value (-1e30,1e30) is used.", tbarrier.pars["file"]), "Warning");
                    tbarrier.xrange1 = -1e30;
                    tbarrier.xrange2 = 1e30;
                }
                else
                {
                    List<double> txs = new List<double>();
                    string txx = tbarrier.pars["xrange"].Replace("[","").Replace("]","");
                    foreach (string tx in txx.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries))
                    {
                        txs.Add(double.Parse(tx));
                    }
                    if (txs.Count != 2) { MessageBox.Show("The range should have exactly two values.", "Error"); tabControl1.Enabled = true; return; }
                    // Sorting makes [5,0] and [0,5] the same range.
                    txs.Sort();
                    tbarrier.xrange1 = txs[0];
                    tbarrier.xrange2 = txs[1];
                }
                switch (tbarrier.pars["type"])
                {
                    case "gaussian":
                        if (!tbarrier.pars.ContainsKey("coef")) { MessageBox.Show(string.Format("Parameter 'coef' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        if (!tbarrier.pars.ContainsKey("constant")) { MessageBox.Show(string.Format("Parameter 'constant' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        if (!tbarrier.pars.ContainsKey("resistence")) { MessageBox.Show(string.Format("Parameter 'resistence' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        double a = double.Parse(tbarrier.pars["coef"]);
                        double b = double.Parse(tbarrier.pars["constant"]);
                        List<double> xs = new List<double>();
                        List<double> ys = new List<double>();
                        string xc = tbarrier.pars["resistence"].Replace("[", "").Replace("]", "");
                        foreach (string tx in xc.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Each resistence entry is "x:y", where the text before the colon is a
                            // raster value and the text after it is the intensity.
                            ys.Add(double.Parse(tx.Substring(tx.IndexOf(":") + 1)));
                            xs.Add(double.Parse(tx.Substring(0, tx.IndexOf(":"))));
                        }
                        if (xs.Count != 2) { MessageBox.Show(string.Format("Number of resistence should be two in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        if (ys[0] != ys[1]) { MessageBox.Show(string.Format("Intensity of two resistence should be equal in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        // The curve peaks at x0, the midpoint of the two x values, and z is chosen
                        // so exp(-xr²/z) equals the shared intensity at both points. Example:
                        // resistence=[10:0.5,30:0.5] gives x0=20, xr=10 and z=100/ln2≈144.3. A
                        // cell value of 10 or 30 then maps to b+0.5a, and 20 maps to b+a.
                        double x0 = (xs[0] + xs[1]) / 2;
                        double xr = Math.Abs(x0 - xs[0]);
                        double z = xr * xr / (-Math.Log(ys[0]));
                        // The transform overwrites mat2 in place, so the raw raster values are
                        // gone once the layer is processed.
                        for (int i = 0; i < IX; i++)
                            for (int j = 0; j < IY; j++)
                            {
                                double x = tbarrier.mat2[i, j] - x0;
                                if (tbarrier.mat2[i, j] >= tbarrier.xrange1 && tbarrier.mat2[i, j] <= tbarrier.xrange2)
                                {
                                    tbarrier.mat2[i, j] = (float)(b + a * Math.Exp(-x * x / z));
                                }
                                else tbarrier.mat2[i, j] = 0;
                            }
                        break;
                    case "triangular":
                        if (!tbarrier.pars.ContainsKey("coef")) { MessageBox.Show(string.Format("Parameter 'coef' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        if (!tbarrier.pars.ContainsKey("constant")) { MessageBox.Show(string.Format("Parameter 'constant' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        if (!tbarrier.pars.ContainsKey("function")) { MessageBox.Show(string.Format("Parameter 'function' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        a = double.Parse(tbarrier.pars["coef"]);
                        b = double.Parse(tbarrier.pars["constant"]);
                        switch (tbarrier.pars["function"])
                        {
                            case "sin":
                                for (int i = 0; i < IX; i++)
                                    for (int j = 0; j < IY; j++)
                                        if (tbarrier.mat2[i, j] >= tbarrier.xrange1 && tbarrier.mat2[i, j] <= tbarrier.xrange2)
                                        {
                                            // The cell value is read as degrees. With sin, a value
                                            // of 90 maps to b+a and a value of 0 maps to b.
                                            tbarrier.mat2[i, j] = (float)(b + a * Math.Sin(tbarrier.mat2[i, j] / 180f * Math.PI));
                                        }
                                        else tbarrier.mat2[i, j] = 0;
                                break;
                            case "cos":
                                for (int i = 0; i < IX; i++)
                                    for (int j = 0; j < IY; j++)
                                        if (tbarrier.mat2[i, j] >= tbarrier.xrange1 && tbarrier.mat2[i, j] <= tbarrier.xrange2)
                                        {
                                            tbarrier.mat2[i, j] = (float)(b + a * Math.Cos(tbarrier.mat2[i, j] / 180f * Math.PI));
                                        }
                                        else tbarrier.mat2[i, j] = 0;
                                break;
                            default: MessageBox.Show(string.Format("Parameter '{1}' not recognized in landscape feature '{0}'.", tbarrier.name,tbarrier.pars["function"]), "Error"); tabControl1.Enabled = true; return;
                        }
                        break;
                    case "linear":
                        if (!tbarrier.pars.ContainsKey("resistence")) { MessageBox.Show(string.Format("Parameter 'resistence' not found in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        List<double> xxs = new List<double>();
                        List<double> yys = new List<double>();
                        string xxc = tbarrier.pars["resistence"].Replace("[", "").Replace("]", "");
                        foreach (string tx in xxc.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            yys.Add(double.Parse(tx.Substring(tx.IndexOf(":") + 1)));
                            xxs.Add(double.Parse(tx.Substring(0, tx.IndexOf(":"))));
                        }
                        if (xxs.Count <= 1) { MessageBox.Show(string.Format("At least two resistence should be assigned in landscape feature '{0}'.", tbarrier.name), "Error"); tabControl1.Enabled = true; return; }
                        // Points are sorted by x, and the matching y values are swapped alongside
                        // so each pair stays together.
                        for (int i = 0; i < xxs.Count; i++)
                            for (int j = i + 1; j < xxs.Count; j++)
                            {
                                if (xxs[i] > xxs[j]) { double tj = xxs[i]; xxs[i] = xxs[j]; xxs[j] = tj; tj = yys[i]; yys[i] = yys[j]; yys[j] = tj; }
                            }
                        // alphas[i] and betas[i] are the slope and intercept of the segment from
                        // point i-1 to point i; index 0 is never filled or used.
                        double[] alphas = new double[xxs.Count];
                        double[] betas = new double[xxs.Count];
                        for (int i = 1; i < xxs.Count; i++)
                        {
                            alphas[i] = (yys[i] - yys[i - 1]) / (xxs[i] - xxs[i - 1]);
                            betas[i] = yys[i] - alphas[i] * xxs[i];
                        }
                        for (int i = 0; i < IX; i++)
                            for (int j = 0; j < IY; j++)
                            {
                                double y = tbarrier.mat2[i, j];
                                if (y >= tbarrier.xrange1 && y <= tbarrier.xrange2)
                                {
                                    // Values below the first x use segment 1, and values above the
                                    // last x use the last segment, both extrapolated linearly.
                                    // Otherwise jx is the first point whose x exceeds the value,
                                    // capped at the last segment. Example: points 0:1, 10:5, 20:3
                                    // give alphas 0.4 and -0.2 and betas 1 and 7. The value 15
                                    // stops at jx=2 and maps to -3+7=4, and -5 uses jx=1 and maps
                                    // to -1.
                                    int jx = 1;
                                    if (y < xxs[0]) jx = 1;
                                    else if (tbarrier.mat2[i, j] > xxs[xxs.Count - 1]) jx = xxs.Count - 1;
                                    else
                                    {
                                        jx = 1;
                                        for (; jx < xxs.Count - 1 && xxs[jx] <= y; jx++) ;
                                    }
                                    tbarrier.mat2[i, j] = (float)(alphas[jx] * y + betas[jx]);
                                }
                                else tbarrier.mat2[i, j] = 0;
                            }
                        break;
                }
                barriers.Add(tbarrier);
            }
            // This exchange sort orders layers by name and compares every pair, so two layers
            // whose paths agree up to ".tif" stop the run.
            for (int i = 0; i < barriers.Count;i++ )
                for (int j = i + 1; j < barriers.Count; j++)
                {
                    if (string.Compare(barriers[i].name, barriers[j].name) > 0)
                    {
                        barrier ta = barriers[i];
                        barriers[i] = barriers[j];
                        barriers[j] = ta;
                    }
                    else if (string.Compare(barriers[i].name, barriers[j].name) == 0) { MessageBox.Show(string.Format("Same landscape feature name found, '{0}'.",barriers[i].name), "Error"); tabControl1.Enabled = true; return; }
                }
            List<string> header = new List<string>();
            double[] bvs = new double[barriers.Count];
            // landscapeparvn is a form field recreated empty just before getlandscapepars, which
            // starts at index 0 with an empty prefix. Its entries' names are read below, and the
            // list itself goes to the worker threads.
            landscapeparvn = new List<landscapeparv>();
            getlandscapepars(0, header, bvs, "", barriers);
            string[,] table = null;
            // readtable returns the offending line when rows differ in length, and an empty string
            // when the table is consistent.
            string er = readtable(textBox7.Text, out table);
            if (er != "") { MessageBox.Show("Number of elements of each line of the matrix do not match in coordinate textbox!\r\nAt line: '" + er + "'", "Error"); tabControl1.Enabled = true; return; }
            Dictionary<string, pos> posx = new Dictionary<string, pos>();
            // Each row holds a sample name, x and y, and any further columns are ignored.
            for (int i = 0, count = table.GetLength(0); i < count; i++)
            {
                if (posx.ContainsKey(table[i, 0])) { MessageBox.Show("Repeat sampling name found in the coordinate textbox.", "Error"); tabControl1.Enabled = true; return; }
                double x, y;
                if (table.GetLength(1) < 3 || !double.TryParse(table[i, 1], out x) || !double.TryParse(table[i, 2], out y)) { MessageBox.Show("Line '" + table[i, 0] + "' should hold a name, x and y.", "Error"); tabControl1.Enabled = true; return; }
                posx[table[i, 0]] = new pos(table[i, 0], x, y);
            }
            double top = (double)numericUpDown2.Value;
            double bottom = (double)numericUpDown3.Value;
            double left = (double)numericUpDown5.Value;
            double right = (double)numericUpDown4.Value;
            int xmin = int.MaxValue;
            int xmax = 0;
            int ymin = int.MaxValue;
            int ymax = 0;
            List<pos> posin = new List<pos>();
            foreach (pos t in posx.Values)
            {
                // The bounds are inclusive, and a single point outside them rejects the whole run.
                if (t.X < left || t.X > right || t.Y > top || t.Y < bottom) { MessageBox.Show("Sampling location out of range.", "Error"); tabControl1.Enabled = true; return; }
                // x1 is the point's fraction of the west-east span measured at its own y, and y1
                // its fraction of the north-south span at its own x, both taken with getdistance.
                // Scaling gives pixel indexes: with IY=101 columns, x1=0.25 becomes column 25.
                double x1 = getdistance(left, t.Y, t.X, t.Y) / getdistance(left, t.Y, right, t.Y);
                double y1 = getdistance(t.X, top, t.X, t.Y) / getdistance(t.X, top, t.X, bottom);
                // These pos objects are changed in place, so from here X is a column index and Y a
                // row index, no longer map coordinates.
                t.X = Math.Round(x1 * (IY - 1));
                t.Y = Math.Round(y1 * (IX - 1));
                if (t.X < xmin) xmin = (int)t.X;
                if (t.X > xmax) xmax = (int)t.X;
                if (t.Y < ymin) ymin = (int)t.Y;
                if (t.Y > ymax) ymax = (int)t.Y;
                posin.Add(t);
            }
            if (posin.Count <= 1) { MessageBox.Show("There should be at least two populations or individuals. ", "Error"); tabControl1.Enabled = true; return; }
            // Samples are sorted by name, so posi and the posin list handed to the threads share
            // one order.
            for (int i = 0; i < posin.Count; i++)
                for (int j = i + 1; j < posin.Count; j++)
                {
                    if (string.Compare(posin[i].name, posin[j].name) > 0) { pos ta = posin[i]; posin[i] = posin[j]; posin[j] = ta; }
                }
            string[] posi = new string[posin.Count];
            for (int i = 0; i < posin.Count; i++) posi[i] = posin[i].name;
            string[] parss = new string[landscapeparvn.Count];
            for (int i = 0; i < landscapeparvn.Count; i++) parss[i] = landscapeparvn[i].name;
            string[] barriern = new string[barriers.Count];
            for (int i = 0; i < barriern.Length; i++) barriern[i] = barriers[i].name;
            // Preview reuses an existing L.bin; only a missing file or a Compile click calls
            // CreateMatrixFile.
            if (!File.Exists("L.bin") || ((Button)sender).Text == "Compile")
            {
                if (!CreateMatrixFile(posi, parss, "L.bin", barriern)) { tabControl1.Enabled = true; return; }
                ShowLandscapeList();
            }
            // The locals are cleared and a collection is forced before the rasters are serialized
            // below, which briefly doubles their memory use.
            temp = null;
            header = null;
            bvs = null;
            table = null;
            er = null;
            posx = null;
            posi = null;
            parss = null;
            GC.Collect();
            // Expand block -1 holds IY, then IX, then each layer's float cells (4 bytes each) in
            // name-sorted order. It is written only when IsExpandExists(-1) is false, so later
            // runs reuse it.
            if (!IsExpandExists(-1))
            {
                BinaryWriter bw = new BinaryWriter(new MemoryStream());
                bw.Write(IY);
                bw.Write(IX);
                foreach (barrier t in barriers)
                    bw.Write(tobin<float>(t.mat2,4));
                bw.Flush();
                // The reader wraps the same memory stream, so after rewinding to 0 it returns
                // exactly the bytes just written.
                BinaryReader br = new BinaryReader(bw.BaseStream);
                br.BaseStream.Position = 0;
                WriteMatrixExpand(br.ReadBytes((int)br.BaseStream.Length), -1, "L.bin");
                br.Close();
            }
            // numericUpDown9 and 10 trim fractions off the left and right, and 11 and 12 off the
            // bottom and top. The min/max with the sample bounds keeps every sample inside the
            // window. Example: IY=201, numericUpDown9=0.1 and xmin=30 give (int)(200*0.1)=20, so
            // xm=20; with xmin=10, xm would be 10.
            int xn = Math.Max((int)((IY - 1) * (1 - numericUpDown10.Value)), xmax);
            int xm = Math.Min((int)((IY - 1) * numericUpDown9.Value), xmin);
            int ym = Math.Max((int)((IX - 1) * (1 - numericUpDown11.Value)), ymax);
            int yn = Math.Min((int)((IX - 1) * numericUpDown12.Value), ymin);
            if (((Button)sender).Text == "Preview")
            {
                progress = 0;
                // The maximum counts each sample pair once, plus one: 5 samples give 10+1=11.
                toolStripProgressBar1.Maximum = posin.Count * (posin.Count - 1) / 2 + 1;
                threads = new Thread[1];
                threads[0] = new Thread(previewlandscape);
                threads[0].IsBackground = true;
                // The preview thread gets the selected matrix index, and a thread count of 1
                // because threads has a single element.
                int selected = listViewDouble1.SelectedItems[0].Index;
                threads[0].Start(new object[] { selected, 
                    threads.Length, barriers, landscapeparvn, posin, xm, xn, yn, ym, comboBox15.SelectedIndex});
                starttimer2();
                return;
            }
            else
            {
                // numericUpDown14 and 13 are 1-based; they are turned into 0-based indexes clamped
                // to [0, Count-1], and the progress maximum is the size of that range.
                int parstart = Math.Max((int)numericUpDown14.Value - 1, 0);
                int parend = Math.Min((int)numericUpDown13.Value - 1, landscapeparvn.Count - 1);
                // tparsn holds one flag per landscapeparvn entry in the range, and the same array
                // object goes to every thread.
                bool[] tparsn = new bool[parend - parstart + 1];
                progress = 0;
                toolStripProgressBar1.Maximum = parend - parstart + 1;
                threads = new Thread[(int)numericUpDown1.Value];
                starttimer2();
                for (int i = 0; i < threads.Length; i++)
                {
                    threads[i] = new Thread(processlandscape);
                    threads[i].IsBackground = true;
                    // Each thread gets its own index i and the total thread count. The barriers,
                    // landscapeparvn and posin lists are passed by reference and shared by all
                    // threads.
                    threads[i].Start(new object[] { i, 
                    threads.Length, barriers, landscapeparvn, posin, xm, xn, yn, ym,comboBox15.SelectedIndex,
                    parstart,parend,tparsn});
                }
            }
        }

        /// <summary>
        /// Only each position's pixel X and Y are copied into the new array, in list order; names
        /// are not carried over.
        /// </summary>
        private Form1.posc[] ToPosc(List<pos> pos)
        {
            posc[] t = new posc[pos.Count];
            for (int i = 0; i < pos.Count; i++) { t[i].X = pos[i].X; t[i].Y = pos[i].Y; }
            return t;
        }
    }
}
