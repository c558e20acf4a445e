/*
 * Turns tab-separated text from the form into distance matrices, stores them in binary .bin files,
 * and reads, flags and edits those files. A file starts with three ints: the matrix count, the
 * name count, and the offset where the text ends. Then comes one UTF-8 line for each name, each
 * matrix name and any extra name, followed by one fixed slot per matrix: a written-flag byte and
 * then name-count squared doubles. After the slots is a chain of variable-length records, each an
 * int id, an int length and that many bytes, closed by a pair of -10 ints. The button handlers
 * parse and check a table, call CreateMatrixFile to lay out the file, then call WriteMatrixFile
 * once per slot in the same order as the matrix names; the record methods walk the chain from the
 * end of the slots and rewrite it in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace 测绘截图 {
    public partial class Form1 : Form
    {
        /// <summary>
        /// Returns true when the caller may go on and build a new file, and false when the user
        /// chose to stop.
        /// </summary>
        bool BatchDelete(string files)
        {
            // In debug mode nothing is deleted and the caller carries on.
            if (isdebug) return true;
            bool isdel = false;
            // Any isbatch value other than -2 deletes without asking; only -2 prompts for each
            // file.
            if (isbatch != -2) isdel = true;
            // The pattern, such as "mantel *D*.txt", is matched inside dir, the same folder prefix
            // GetMatrixFactorName puts before .bin names.
            foreach (FileInfo f in new DirectoryInfo(dir).GetFiles(files)) {
                if (isdel) f.Delete();
                else switch (MessageBox.Show("The next Mantel tests results: '" + f + "' will be deleted. \r\n Click 'OK' to delete file, 'No' to stop compile, 'Cancel' to DELETE and skip the following notices.", "Warning", MessageBoxButtons.YesNoCancel))
                {
                    case DialogResult.Yes:
                        f.Delete();
                        break;
                    case DialogResult.No:
                        // Files deleted before this answer stay deleted; the handler returns
                        // before touching any .bin file.
                        return false;
                    case DialogResult.Cancel:
                        // Cancel sets isdel so the rest of this call deletes silently; the choice
                        // does not carry over to the next call.
                        isdel = true;
                        f.Delete();
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills row i of tab from one line. Because empty entries are removed, "a\t\tb" counts as
        /// two cells. On a count that differs from width, nothing is written and false is returned.
        /// </summary>
        bool readtable(string a, string[,] tab, int i, int width) 
        {
            string[] cells = a.Split(new char[1] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (cells.Length != width) return false;
            for (int j = 0; j < cells.Length; j++) tab[i, j] = cells[j];
            return true;
        }
        string readtable(string a, out string[,] re)
        {
            // Blank lines, and lines of only spaces or tabs, are dropped. Empty cells are dropped
            // too, so a row with an empty cell comes out short and is returned as the mismatching
            // line. A result of "" means every row matched the width of the first row. Empty or
            // blank text gives a table of no rows, one column wide so that the callers' rows %
            // columns stays defined.
            string[] lines = Array.FindAll(a.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), l => l.Trim() != "");
            int width = lines.Length == 0 ? 1 : lines[0].Split(new char[1] { '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            int height = lines.Length;
            re = new string[height, width];
            for (int i = 0; i < height; i++) 
            {
                // Rows before the bad one are already filled in re; the caller only gets the text
                // of the bad line.
                if (!readtable(lines[i], re, i, width)) return lines[i];
            }
            return "";
        }

        /// <summary>
        /// The CRLF ending makes each string one text line, which GetMatrixFactorName relies on
        /// when it splits the block back on CR and LF.
        /// </summary>
        byte[] string2utf8(string a) { return Encoding.UTF8.GetBytes(a + "\r\n"); }

        /// <summary>
        /// 获取矩阵名称
        /// </summary>
        string[] GetMatrixFactorName (string xs){
            // The third int is the offset where the name text ends, so xcount - 12 is the length
            // of the text after the 12-byte header.
            BinaryReader br = new BinaryReader(new FileStream(dir + xs + ".bin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            int vcout = br.ReadInt32(), mcount = br.ReadInt32(), xcount = br.ReadInt32();
            string[] names = Encoding.UTF8.GetString(br.ReadBytes(xcount - 12)).Split(new char[2]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            br.Close();
            string[] re = new string[names.Length - mcount - vcout];
            for (int i = 0; i < re.Length; i++) re[i] = names[vcout + mcount + i];
            return re;
        }

        /// <summary>
        /// 写入矩阵文件
        /// </summary>
        bool CreateMatrixFile(string[] names, string[] vars, string output, string[] factornames = null)
        {
            for (int tries = 1; ; tries++) {
                // An exception, such as the output being held open elsewhere, closes the writer
                // and makes the loop retry after 10 ms. The tenth failure is shown and false is
                // returned, so the caller stops.
                try {
                    using (BinaryWriter bw = new BinaryWriter(new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
                    {
                        // The matrix count in the header is vars.Length, so callers pass one
                        // matrix name for each slot they will later write.
                        int varcount = vars.Length, namecount = names.Length;
                        bw.Write(varcount); 
                        bw.Write(namecount); //长名数
                        // This placeholder keeps the text starting at byte 12 and is overwritten
                        // just below.
                        bw.Write(namecount); //短名数
                        foreach (string s in names) bw.Write(string2utf8(s));
                        foreach (string s in vars) bw.Write(string2utf8(s));
                        if (factornames != null) foreach (string s in factornames) bw.Write(string2utf8(s));
                        // Going back to byte 8 stores the end of the text, later read as metaend;
                        // the stream is then moved back to its end.
                        bw.BaseStream.Position = 8;
                        int metaend = (int)bw.BaseStream.Length;
                        bw.Write(metaend);
                        bw.BaseStream.Position = bw.BaseStream.Length;
                        // Each slot is one flag byte plus namecount² doubles, and all-zero slots
                        // count as unwritten. Example: 5 names give 5*5*8+1 = 201 bytes per slot.
                        byte[] m = new byte[namecount * namecount * 8 + 1];
                        // No record or -10 terminator is written, so the record chain starts empty
                        // at the end of the file.
                        for (int i = 0; i < varcount; i++) bw.Write(m);
                        bw.Close();
                    }
                    return true;
                } catch (Exception ex) {
                    if (tries == 10) { MessageBox.Show("File '" + output + "' could not be written.\r\n" + ex.Message, "Error"); return false; }
                    System.Threading.Thread.Sleep(10);
                }
            }
        }
        /// <summary>
        /// 确定矩阵是否已写入
        /// </summary>
        bool IsMatrixWrited(int id, string output)
        {
            BinaryReader br = new BinaryReader(new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            br.ReadInt32();
            // Slot id starts at metaend + id × slot size, counting from 0 in write order; its
            // first byte is 1 once WriteMatrixFile has filled it and 0 while still zeroed.
            int mcount = br.ReadInt32(), metaend = br.ReadInt32(), pos8 = mcount * mcount * 8 + 1;
            br.BaseStream.Position = metaend + pos8 * id;
            bool written = br.ReadBoolean();
            br.Close();
            return written;
        }

        /// <summary>
        /// 获取矩阵文件个数
        /// </summary>
        int GetBinMatrixCount(string output)
        {
            // Opens dir + name + ".bin" and returns the first header int, the number of fixed
            // slots.
            BinaryReader br = new BinaryReader(new FileStream(dir + output + ".bin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            int count = br.ReadInt32();
            br.Close();
            return count;
        }

        /// <summary>
        /// 确定矩阵是否存在
        /// </summary>
        bool IsExpandExists(int id) {
            // Works on L.bin in the current folder, not under dir.
            BinaryReader reader = new BinaryReader(new FileStream("L.bin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            int maxindex = reader.ReadInt32(), mcount = reader.ReadInt32(), metaend = reader.ReadInt32();
            int pos8 = mcount * mcount * 8 + 1, realid;
            // The record chain starts right after the maxindex fixed slots.
            reader.BaseStream.Position = metaend + pos8 * maxindex;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // Each record is id, length, data. For a non-matching id the skip reads the length
                // first and then adds the position after it, since C# evaluates the left operand
                // first, which lands on the next record's id.
                realid = reader.ReadInt32();
                if (id == realid)
                {
                    reader.Close();
                    return true;
                }
                else if (realid == -10)
                {
                    reader.Close();
                    return false;
                }
                else reader.BaseStream.Position = reader.ReadInt32() + reader.BaseStream.Position;
            }
            // Reaching the end without a -10 terminator, as in a file CreateMatrixFile has just
            // made, also means not found.
            reader.Close(); return false;
        }

        /// <summary>
        /// 获取景观矩阵
        /// </summary>
        byte[] ReadMatrixExpand(int id, string file)
        {
            GC.Collect();
            BinaryReader reader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            //num值表示存在矩阵个数
            int maxindex = reader.ReadInt32(), mcount = reader.ReadInt32(), metaend = reader.ReadInt32();
            int pos8 = mcount * mcount * 8 + 1, realid;
            // Same chain walk as IsExpandExists, but on the given file; a match returns that
            // record's data bytes and an absent id returns null.
            reader.BaseStream.Position = metaend + pos8 * maxindex;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                realid = reader.ReadInt32();
                if (id == realid)
                {
                    byte[] a = reader.ReadBytes(reader.ReadInt32());
                    reader.Close();
                    return a;
                }
                else if (realid == -10)
                {
                    reader.Close();
                    return null;
                }
                else reader.BaseStream.Position = reader.ReadInt32() + reader.BaseStream.Position;
            }
            reader.Close(); return null;
        }

        /// <summary>
        /// 获取景观矩阵
        /// </summary>
        BinaryReader ReadMatrixExpand(int id)
        {
            GC.Collect();
            BinaryReader reader = new BinaryReader(new FileStream("L.bin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            //num值表示存在矩阵个数
            int maxindex = reader.ReadInt32(), mcount = reader.ReadInt32(), metaend = reader.ReadInt32();
            int pos8 = mcount * mcount * 8 + 1, realid;
            reader.BaseStream.Position = metaend + pos8 * maxindex;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                realid = reader.ReadInt32();
                if (id == realid)
                {
                    // The length is read and dropped so the returned reader sits on the first data
                    // byte. On a match the reader stays open and the caller must close it; only
                    // the not-found paths close it here.
                    reader.ReadInt32();
                    return reader;
                }
                else if (realid == -10)
                {
                    reader.Close();
                    return null;
                }
                else reader.BaseStream.Position = reader.ReadInt32() + reader.BaseStream.Position;
            }
            reader.Close(); return null;
        }

        /// <summary>
        /// 移除景观矩阵
        /// </summary>
        void RemoveMatrixExpand(int id)
        {
            BinaryReader reader = new BinaryReader(new FileStream("L.bin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            //num值表示存在矩阵个数
            int maxindex = reader.ReadInt32(), mcount = reader.ReadInt32(), metaend = reader.ReadInt32();
            int pos8 = mcount * mcount * 8 + 1, realid;
            // A second stream on the same file writes while the first reads, and
            // FileShare.ReadWrite lets both be open.
            BinaryWriter writer = new BinaryWriter(new FileStream("L.bin", FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            // The flag of slot id is cleared, so id is used here both as a slot index and as a
            // record id.
            writer.BaseStream.Position = metaend + pos8 * id;
            writer.Write(false);
            reader.BaseStream.Position = metaend + pos8 * maxindex;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                realid = reader.ReadInt32();
                int len = reader.ReadInt32();
                if (id == realid)
                {
                    // The writer goes to where the removed record began, and each later record is
                    // copied down over it. Writes always land before the reader's position, so no
                    // record is overwritten before it has been read.
                    writer.BaseStream.Position = reader.BaseStream.Position - 8;
                    reader.BaseStream.Position += len;
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        int p = reader.ReadInt32();
                        len = reader.ReadInt32();
                        if (p == -10) break;
                        reader.BaseStream.Position -= 8;
                        writer.Write(reader.ReadBytes(len + 8));
                    }
                    // A new terminator follows the last moved record. The file is not shortened;
                    // bytes left past the terminator are ignored because every walk stops at -10.
                    // Example: with records A (length 10) and B (length 4), removing A puts B's 12
                    // bytes and the 8-byte terminator where A began.
                    writer.Write(-10);
                    writer.Write(-10);
                    reader.Close();
                    writer.Close();
                    return;
                }
                else if (realid == -10)
                {
                    // An id with no record leaves the chain as it was, though the slot flag is
                    // already cleared.
                    reader.Close();
                    writer.Close();
                    return;
                }
                else reader.BaseStream.Position += len;
            }
            // A file with no terminator yet, such as a fresh one, ends the loop here.
            reader.Close();
            writer.Close();
        }

        /// <summary>
        /// 写入屏风矩阵
        /// </summary>
        void WriteMatrixExpand(byte[] data, int id, string file = "L.bin")
        {
            // Stores data as the record for id and replaces any old one. An existing record is
            // removed by moving later records down, and the new one then goes at the end, so
            // records keep no fixed order.
            BinaryReader reader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            //num值表示存在矩阵个数
            int maxindex = reader.ReadInt32();
            //矩阵大小
            int mcount = reader.ReadInt32();
            //矩阵同步信息总长度
            int metaend = reader.ReadInt32();
            //矩阵尺寸
            int pos8 = mcount * mcount * 8 + 1;
            //矩阵指针移动
            reader.BaseStream.Position = metaend + pos8 * maxindex;
            //文件长度
            int lenfile = (int)reader.BaseStream.Length;
            // lenfile keeps the file length when no terminator is found, so the new record is then
            // appended at the end.
            int realid, len;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                realid = reader.ReadInt32();
                len = reader.ReadInt32();
                if (id == realid)
                {
                    //目标文件（写）
                    BinaryWriter writer = new BinaryWriter(new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
                    writer.BaseStream.Position = reader.BaseStream.Position - 8;
                    reader.BaseStream.Position += len;
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        int p = reader.ReadInt32();
                        len = reader.ReadInt32();
                        if (p == -10) break;
                        reader.BaseStream.Position -= 8;
                        writer.Write(reader.ReadBytes(len + 8));
                    }
                    // The new record goes where the moved records end, followed by a fresh
                    // terminator.
                    writer.Write(id);
                    writer.Write(data.Length);
                    writer.Write(data);
                    writer.Write(-10);
                    writer.Write(-10);
                    reader.Close();
                    writer.Close();
                    return;
                }
                else if (realid == -10)
                {
                    // Without a matching id, the new record overwrites the terminator, which
                    // starts 8 bytes before the current position.
                    lenfile = (int)reader.BaseStream.Position - 8;
                    break;
                }
                else reader.BaseStream.Position += len;
            }
            reader.Close();
            //目标文件（写）
            BinaryWriter writer2 = new BinaryWriter(new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            // Example: a fresh file with no records has length metaend + maxindex × slot size, so
            // the first record goes right after the last slot.
            writer2.BaseStream.Position = lenfile;
            writer2.Write(id);
            writer2.Write(data.Length);
            writer2.Write(data);
            writer2.Write(-10);
            writer2.Write(-10);
            writer2.Close();
            return;
        }

        /// <summary>
        /// 矩阵实现之double类型
        /// </summary>
        void WriteMatrixFile(double[,] mat, int id, string output)
        {
            BinaryReader br = new BinaryReader(new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            br.ReadInt32();
            int mcount = br.ReadInt32(), metaend = br.ReadInt32();
            br.Close();
            int pos8 = mcount * mcount * 8 + 1;
            BinaryWriter bw = new BinaryWriter(new FileStream(output, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            // Only slot id is overwritten in place; the other slots and the record chain are left
            // alone.
            bw.BaseStream.Position = metaend + pos8 * id;
            byte[] a = new byte[pos8];
            // BlockCopy copies mat row by row, so mat must hold at least mcount × mcount doubles;
            // the copy starts at byte 1 to leave room for the flag.
            Buffer.BlockCopy(mat, 0, a, 1, pos8 - 1);
            // This flag is the byte IsMatrixWrited reads.
            a[0] = 1;
            bw.Write(a);
            bw.Close();
        }

        /// <summary>
        /// 矩阵实现之float类型
        /// </summary>
        void WriteMatrixFile(float[,] mat2, int id, string output)
        {
            // For L.bin, the id is passed to MarkLandscapeCalculated before anything is written.
            if (output == "L.bin") MarkLandscapeCalculated(id);
            BinaryReader br = new BinaryReader(new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            br.ReadInt32();
            int mcount = br.ReadInt32(), metaend = br.ReadInt32();
            br.Close();
            // The floats are widened to doubles so the slot has the same layout as in the double
            // overload; only the top-left mcount × mcount cells of mat2 are read.
            double[,] mat = new double[mcount, mcount];
            for (int i = 0; i < mcount; i++)
                for (int j = 0; j < mcount; j++)
                    mat[i, j] = mat2[i, j];
            int pos8 = mcount * mcount * 8 + 1;
            BinaryWriter bw = new BinaryWriter(new FileStream(output, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            bw.BaseStream.Position = metaend + pos8 * id;
            byte[] a = new byte[pos8];
            Buffer.BlockCopy(mat, 0, a, 1, pos8 - 1);
            a[0] = 1;
            bw.Write(a);
            bw.Close();
        }

        /// <summary>
        /// Degrees to radians, e.g. 180 gives π.
        /// </summary>
        private static double rad(double d)
        {
            return d * Math.PI / 180.0;
        }

        /// <summary>
        /// Haversine great-circle distance with x as longitude and y as latitude in degrees: a and
        /// b are the latitude and longitude differences, and the Asin term is the central angle in
        /// radians.
        /// </summary>
        double getdistance(double x1, double y1, double x2, double y2) {
            double radLat1 = rad(y1);
            double radLat2 = rad(y2);
            double a = radLat1 - radLat2;
            double b = rad(x1) - rad(x2);

            double result = (2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2))));
            // The angle is scaled by EARTH_RADIUS and then by 1000, so a radius in kilometres
            // yields metres. Example: points one degree of latitude apart give an angle of about
            // 0.01745, which with a radius of 6371 is about 111,195.
            result = result * EARTH_RADIUS;
            result = result * 1000;
            return result;
        }

        /// <summary>
        /// Builds D.bin from a table of name, x and y rows, storing pairwise geographic distances
        /// and, if chosen, their log transform.
        /// </summary>
        void button1_Click(object sender, EventArgs e) {
            SaveSettings(null, null);
            // If the user stops at a prompt, the handler returns before the tab control is
            // disabled; every later error path enables it again.
            if (!BatchDelete("mantel *D*.txt")) return;
            tabControl1.Enabled = false;
            string[,] s;
            string ss = readtable(textBox7.Text, out s);
            if (ss != "")
            {
                MessageBox.Show("Number of elements of each line of the matrix do not match!\r\nAt line: '" + ss + "'", "Error");
                tabControl1.Enabled = true; return;
            }
            // count is the number of rows, one per population or individual, and len is the number
            // of columns.
            int count = s.GetLength(0), len = s.GetLength(1);
            if (count < 2)
            {
                MessageBox.Show("There should be at least two populations or individuals. ", "Error");
                tabControl1.Enabled = true; return;

            }
            List<string> names = new List<string>();
            for (int i = 0; i < count; i++) names.Add(s[i, 0]);
            // Sorting fixes the order of names in D.bin and the row and column order of every
            // matrix; pp maps each name to its sorted index.
            names.Sort();
            List<uint> listuint = new List<uint>();
            foreach (string a in names)
            {
                // Duplicates are found by comparing HashUintString values, so two different names
                // with the same hash are also reported as a repeat.
                uint r = HashUintString(a, 512);
                if (!listuint.Contains(r)) listuint.Add(r);
                else { MessageBox.Show("Repeat pop/ind name found: " + a, "Error"); tabControl1.Enabled = true; return; }
            }
            Dictionary<string, int> pp = new Dictionary<string, int>();
            for (int i = 0; i < names.Count; i++) pp[names[i]] = i;
            // Each ticked box adds one matrix, the raw distance for checkBox8 and the "_trans" one
            // for checkBox7, and names2 is filled in the same order as the slots are written
            // below.
            string[] mm = { "Geographic" };
            int mmin = 0;
            string[] names2;
            // With neither box ticked, D.bin gets no slots and the handler reports 0 matrices.
            if (checkBox8.Checked) mmin += mm.Length;
            if (checkBox7.Checked) mmin += mm.Length;
            names2 = new string[mmin];
            int ia = 0;
            foreach (string i in mm)
            {
                if (checkBox8.Checked) names2[ia++] = i;
                if (checkBox7.Checked) names2[ia++] = i + "_trans";
            }
            if (!CreateMatrixFile(names.ToArray(), names2, "D.bin")) { tabControl1.Enabled = true; return; }
            int N = count, count2 = 0;
            double[,] cc = new double[N, 2];
            double[,] mat1 = new double[N, N];
            double[,] mat2 = new double[N, N];
            int jj = 0;
            // Each row must be name, x, y; a row that is not (a header, or spaces for tabs) is
            // reported. Numbers are read in the current culture.
            for (int i = 0; i < N; i++) { int ii = pp[s[i + jj, 0]];
                if (len < 3 || !double.TryParse(s[i + jj, 1], out cc[ii, 0]) || !double.TryParse(s[i + jj, 2], out cc[ii, 1])) { MessageBox.Show("Line '" + s[i + jj, 0] + "' should hold a name, x and y.", "Error"); tabControl1.Enabled = true; return; } }
            // Only pairs with i < j are computed and mirrored; the diagonal stays 0 from
            // allocation.
            for (int i = 0; i < N; i++) for (int j = i + 1; j < N; j++) {
                    mat2[j, i] = mat2[i, j] = getdistance(cc[i, 0], cc[i, 1], cc[j, 0], cc[j, 1]);
                    // The transformed value is ln(1 + distance), so 0 stays 0 and a distance of e
                    // − 1 becomes 1.
                    mat1[j, i] = mat1[i, j] = Math.Log(1 + mat2[i, j]);
                }
            // count2 numbers the slots in the same order names2 was filled.
            if (checkBox8.Checked) WriteMatrixFile(mat2, count2++, "D.bin");
            if (checkBox7.Checked) WriteMatrixFile(mat1, count2++, "D.bin");
            MessageBox.Show("Done!\r\n" + count2 + " matrices writed!", "Done");
            ListBinFiles();
            tabControl1.Enabled = true;
        }

        /// <summary>
        /// Reads stacked square matrices from textBox3. Each block is a header row (matrix name,
        /// then N population names) followed by N rows of a name and N values, and G.bin gets a raw
        /// and/or transformed slot for each.
        /// </summary>
        void button2_Click(object sender, EventArgs e) {
            SaveSettings(null, null);
            if (!BatchDelete("mantel *G*.txt")) return;
            tabControl1.Enabled = false;
            string[,] s;
            string ss = readtable(textBox3.Text, out s);
            if (ss != "") 
            {
                MessageBox.Show("Number of elements of each line of the matrix do not match!\r\nAt line: '" + ss + "'", "Error");
                tabControl1.Enabled = true; return; 
            }
            // sl is the column count, N + 1, and sc the row count. Each block has sl rows, so sc
            // must be a multiple of sl. Example: two 3-population matrices give sl = 4 and sc = 8.
            int sc = s.GetLength(0), sl = s.GetLength(1);
            if (sc % sl != 0)
            {
                MessageBox.Show("The matrices must be square. ", "Error");
                tabControl1.Enabled = true; return;
            }
            // sl of 2 or less would leave at most one population.
            if (sl <= 2)
            {
                MessageBox.Show("The matrix should have at least two rows and two columns. ", "Error");
                tabControl1.Enabled = true; return;
            }
            List<string> listnames = new List<string>();
            // The names in the first header, once sorted, are the reference list and the order
            // used in G.bin.
            for (int i = 0; i < sl - 1; i++) listnames.Add(s[0, i + 1]);
            listnames.Sort();
            List<uint> listuint = new List<uint>();
            foreach (string a in listnames)
            {
                if (a == "") { MessageBox.Show("Ind/pop name should not be empty.", "Error"); tabControl1.Enabled = true; return; }
                uint r = HashUintString(a, 512);
                if (!listuint.Contains(r)) listuint.Add(r);
                else { MessageBox.Show("Repeat pop/ind name found: " + a, "Error"); tabControl1.Enabled = true; return; }
            }
            // Each block's header names and row names must equal the reference once sorted, so
            // blocks may list populations in different orders but not different sets.
            for (int j = 0; j < sc;j += sl) {
                List<string> listnames1 = new List<string>();
                for (int i = 0; i < sl - 1; i++) listnames1.Add(s[j, i + 1]);
                List<string> listnames2 = new List<string>();
                for (int i = 0; i < sl - 1; i++) listnames2.Add(s[j + i + 1, 0]);
                listnames1.Sort();
                listnames2.Sort();
                for (int i = 0; i < sl - 1; i++) {
                    if (listnames[i] != listnames1[i]) { MessageBox.Show("Matrix column header doesn't match.", "Error"); tabControl1.Enabled = true; return; }
                    if (listnames[i] != listnames2[i]) { MessageBox.Show("Matrix row header doesn't match.", "Error"); tabControl1.Enabled = true; return; }
                }
            }
            // The first cell of each header row names its matrix.
            string[] names = new string[sc / sl];
            for (int i = 0; i < sc; i += sl)
                names[i / sl] = s[i, 0];
            listuint = new List<uint>();
            foreach (string a in names)
            {
                if (a == "") { MessageBox.Show("Genetic distance name should not be empty.", "Error"); tabControl1.Enabled = true; return; }
                uint r = HashUintString(a, 512);
                if (!listuint.Contains(r)) listuint.Add(r);
                else { MessageBox.Show("Repeat distance name found: " + a, "Error"); tabControl1.Enabled = true; return; }
            }
            Dictionary<string, int> pp = new Dictionary<string, int>();
            for (int i = 0; i < listnames.Count; i++) pp[listnames[i]] = i;
            // Each matrix gets a raw slot if checkBox2 is ticked and a "_trans" slot if checkBox1
            // is, in that order per matrix, matching the write order at the end of each block.
            int ism = 0;
            if (checkBox2.Checked) ism += names.Length;
            if (checkBox1.Checked) ism += names.Length;
            string[] names2 = new string[ism];
            int ia = 0;
            foreach (string i in names)
            {
                if (checkBox2.Checked) names2[ia++] = i;
                if (checkBox1.Checked) names2[ia++] = i+"_trans";
            }
            if (!CreateMatrixFile(listnames.ToArray(), names2, "G.bin")) { tabControl1.Enabled = true; return; }
            int N = sl - 1, T = sc / sl, count2 = 0;
            for (int t = 0; t < T; t++) {
                double[,] mat = new double[N, N];
                double[,] mat2 = new double[N, N];
                for (int i = 0; i < N; i++) {
                    // Values are placed by the sorted index of their row and column names, so
                    // every stored matrix shares the reference order.
                    int ia1 = pp[s[t * sl + 1 + i, 0]];
                    for (int j = 0; j < N; j++) {
                        int ja1 = pp[s[t * sl, j + 1]];
                        if (!double.TryParse(s[t * sl + 1 + i, j + 1], out mat[ia1, ja1])) { MessageBox.Show("Matrix " + (t + 1) + " is not valid, '" + s[t * sl + 1 + i, j + 1] + "' is not a number.\r\n", "Error"); tabControl1.Enabled = true; return; }
                    }
                }
                for (int i = 0; i < N; i++) {
                    if (mat[i, i] != 0)
                    {
                        MessageBox.Show("Matrix " + (t + 1) + " is not valid, the diagonal cells should be zero." + "\r\n", "Error");
                        tabControl1.Enabled = true; return;
                    }
                    for (int j = i; j < N; j++) {
                        // The transform x / (1 − x) is filled for j from i upward; e.g. 0.2
                        // becomes 0.25, and a value of 1 divides by zero and gives infinity.
                        mat2[i, j] = mat[j, i] / (1 - mat[i, j]);
                        // Symmetry is compared exactly, so values that differ only by rounding
                        // fail.
                        if (mat[i, j] != mat[j, i]) {
                            MessageBox.Show("Matrix " + (t + 1) + " is not symmetric." + "\r\n", "Error");
                            tabControl1.Enabled = true; return;
                        }
                    }
                }
                if (checkBox2.Checked) WriteMatrixFile(mat, count2++, "G.bin");
                if (checkBox1.Checked) WriteMatrixFile(mat2, count2++, "G.bin");
            }
            MessageBox.Show("Done!\r\n" + count2 + " matrices writed!", "Done");
            ListBinFiles();
            tabControl1.Enabled = true;
        }

        /// <summary>
        /// Lists every combination of barrier weights, one weight from each barrier in b, by
        /// recursing one barrier per level; parv builds up with a leading comma that is cut at the
        /// leaf. Example: weights {0, 1} and {2} give "0,2" then "1,2".
        /// </summary>
        void getbarrierpars(int lay, List<string> pars, string parv, List<barrier> b)  {
            if (lay == b.Count) {
                string pp = parv.Substring(1);
                // When writedhash is set, a combination whose hash is already in it is skipped, so
                // it is listed only once across calls.
                if (writedhash != null)
                {
                    uint hash = HashDoubleArrayString(pp, 512);
                    if (writedhash.Contains(hash)) return;
                    writedhash.Add(hash);
                }   
                pars.Add(parv.Substring(1)); 
                return; 
            }
            foreach (double d in b[lay].weights)
            {
                getbarrierpars(lay + 1, pars, parv + "," + d, b);
            }
        }

        /// <summary>
        /// Walks the same weight combinations in the same order as getbarrierpars, summing cval
        /// plus weight × each barrier's matrix, and writes each finished sum into the next B.bin
        /// slot through barrierid.
        /// </summary>
        void getbarriervals(int lay, double[,] cval, string parv, List<barrier> b, int n)
        {
            if (lay == b.Count) {
                string pp = parv.Substring(1);
                // The same hash check as in getbarrierpars skips combinations seen before, so the
                // slot numbers follow the list of strings when writedhash holds the same hashes at
                // the start of both walks.
                if (writedhash != null)
                {
                    uint hash = HashDoubleArrayString(pp, 512);
                    if (writedhash.Contains(hash)) return;
                    writedhash.Add(hash);
                }       
                WriteMatrixFile(cval, barrierid++, "B.bin");
                return; 
            }
            // One buffer per level is reused for every weight. This works because a leaf writes
            // its matrix to the file before returning, and deeper levels build their own buffers
            // from this one.
            double[,] c = new double[n, n];
            foreach (double d in b[lay].weights)
            {
                // Example: a cval of 0 and a weight of 0.5 on a barrier cell of 2 give 1.
                for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) c[i, j] = cval[i, j] + d * b[lay].mat[i, j];
                getbarriervals(lay + 1, c, parv + "," + d, b, n);
            }
        }
    }
}
