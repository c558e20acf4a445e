using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace 测绘截图
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The data folder: the program's own folder, ending in a separator. It is made the current
        /// directory at start, so bare file names and dir + name name the same place.
        /// </summary>
        string dir;
        /// <summary>
        /// Number format of the results and the matrix views, "F" + number of decimals (comboBox7).
        /// </summary>
        string decstr = "F4";
        /// <summary>
        /// Earth radius in kilometres; getdistance multiplies by 1000 to give metres.
        /// </summary>
        const double EARTH_RADIUS = 6371;
        /// <summary>
        /// Line of the batch list being run, -1 before the first line, -2 when no batch runs.
        /// </summary>
        int isbatch = -2;
        bool isdebug = false;
        Thread[] threads;
        int progress, startprogress, lastprogress;
        DateTime Time2Start;
        bool[] calced;
        List<uint> writedhash;
        bool nonzerobarrier;
        int barrierid;

        /// <summary>
        /// Pinned handles of the arrays handed to the native Mantel library, one per array, and
        /// the run (its threads) they were pinned for.
        /// </summary>
        Dictionary<Array, GCHandle> pinned = new Dictionary<Array, GCHandle>();
        Thread[] pinnedfor;

        public Form1()
        {
            Dictionary<string, object> saved = ReadSettings();
            InitializeComponent();
            dir = Application.StartupPath + Path.DirectorySeparatorChar;
            Directory.SetCurrentDirectory(dir);
            comboBox5.SelectedIndex = 0;
            comboBox7.SelectedIndex = 3;
            comboBox15.SelectedIndex = 1;
            ListBinFiles();
            RestoreSettings(this, saved);
            LoadLibraryMantel(true);
        }

        /// <summary>
        /// Started with the argument "Batch" (a restart after failed native calls), the program
        /// runs the batch list again; finished entries of a run are kept by its "Continue" mode.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "Batch") > 0)
                button20_Click(null, null);
        }

        static RegistryKey SettingsKey()
        {
            return Registry.CurrentUser.CreateSubKey("Software\\" + Application.ProductName);
        }

        static Dictionary<string, object> ReadSettings()
        {
            Dictionary<string, object> saved = new Dictionary<string, object>();
            using (RegistryKey key = SettingsKey())
                foreach (string name in key.GetValueNames())
                    saved[name] = key.GetValue(name);
            return saved;
        }

        /// <summary>
        /// Puts the saved values back into the input controls, found by name.
        /// </summary>
        void RestoreSettings(Control parent, Dictionary<string, object> saved)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.Name == "") continue;
                RestoreSettings(c, saved);
                if (!saved.ContainsKey(c.Name)) continue;
                string v = saved[c.Name].ToString();
                if (c is CheckBox) ((CheckBox)c).Checked = bool.Parse(v);
                else if (c is NumericUpDown)
                {
                    NumericUpDown n = (NumericUpDown)c;
                    n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, decimal.Parse(v, CultureInfo.InvariantCulture)));
                }
                else if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDownList)
                    ((ComboBox)c).SelectedIndex = ((ComboBox)c).FindStringExact(v);
                else if (c is TextBox || c is ComboBox) c.Text = v;
            }
        }

        /// <summary>
        /// Stores the input controls below parent (all of them when viewer is false, else the
        /// matrix viewer's choices only) under their names.
        /// </summary>
        void StoreSettings(RegistryKey key, Control parent, bool viewer)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.Name == "") continue;
                StoreSettings(key, c, viewer);
                if (viewer && c != comboBox5 && c != comboBox6 && c != comboBox7) continue;
                if (c is CheckBox) key.SetValue(c.Name, ((CheckBox)c).Checked.ToString());
                else if (c is NumericUpDown) key.SetValue(c.Name, ((NumericUpDown)c).Value.ToString(CultureInfo.InvariantCulture));
                else if ((c is TextBox && !((TextBox)c).ReadOnly) || c is ComboBox) key.SetValue(c.Name, c.Text);
            }
        }

        /// <summary>
        /// Saves every input control to the registry; also run when the window closes.
        /// </summary>
        void SaveSettings(object sender, EventArgs e)
        {
            using (RegistryKey key = SettingsKey()) StoreSettings(key, this, false);
        }

        /// <summary>
        /// Saves the matrix viewer's choices (file, row order, decimals) when one of them changes.
        /// </summary>
        void PreSaveSettings(object sender, EventArgs e)
        {
            using (RegistryKey key = SettingsKey()) StoreSettings(key, this, true);
        }

        /// <summary>
        /// Lists the *.bin files of dir in listView3 (name and number of matrices) and in the file
        /// combo boxes, keeping what each box holds, then refreshes the viewer lists.
        /// </summary>
        void ListBinFiles()
        {
            List<string> files = new List<string>();
            foreach (FileInfo f in new DirectoryInfo(dir).GetFiles("*.bin"))
                files.Add(Path.GetFileNameWithoutExtension(f.Name));
            files.Sort();
            listView3.Items.Clear();
            foreach (string f in files)
                listView3.Items.Add(new ListViewItem(new string[] { f, GetBinMatrixCount(f).ToString() }));
            foreach (ComboBox b in new ComboBox[] { comboBox2, comboBox3, comboBox4, comboBox9, comboBox10, comboBox11, comboBox12,
                comboBox16, comboBox17, comboBox18, comboBox19, comboBox20, comboBox21, comboBox6 })
            {
                string text = b.Text;
                b.Items.Clear();
                if (b != comboBox6) b.Items.Add("");
                b.Items.AddRange(files.ToArray());
                if (b != comboBox6) b.Text = text;
                else b.SelectedIndex = Math.Max(files.IndexOf(text), Math.Min(0, files.Count - 1));
            }
            ShowMatrixList();
            ShowLandscapeList();
        }

        /// <summary>
        /// Hash of a name, used to find repeated names. bits is the length of the SHA-2 digest
        /// used (256, 384 or 512); the digest is folded into 32 bits by exclusive or.
        /// </summary>
        uint HashUintString(string s, int bits)
        {
            HashAlgorithm h = bits == 256 ? (HashAlgorithm)SHA256.Create() : bits == 384 ? (HashAlgorithm)SHA384.Create() : SHA512.Create();
            byte[] d = h.ComputeHash(Encoding.UTF8.GetBytes(s));
            uint r = 0;
            for (int i = 0; i < d.Length; i += 4) r ^= BitConverter.ToUInt32(d, i);
            return r;
        }

        /// <summary>
        /// Hash of a weight list such as "0.5,1" (bits as in HashUintString). Lists equal up to a
        /// common factor give the same matrix for a Mantel test and hash alike, since the weights
        /// are divided by the largest first; an all-zero list hashes to 0 and no other list does.
        /// </summary>
        uint HashDoubleArrayString(string s, int bits)
        {
            string[] w = s.Split(',');
            double max = 0;
            foreach (string x in w) max = Math.Max(max, double.Parse(x));
            if (max == 0) return 0;
            StringBuilder sb = new StringBuilder();
            foreach (string x in w) sb.Append((double.Parse(x) / max).ToString("G12", CultureInfo.InvariantCulture)).Append(',');
            uint r = HashUintString(sb.ToString(), bits);
            return r == 0 ? 1 : r;
        }

        /// <summary>
        /// Adds a result row to listView2 from a worker thread.
        /// </summary>
        void AddResultRow(ListViewItem item)
        {
            Invoke(new MethodInvoker(delegate { listView2.Items.Add(item); }));
        }

        /// <summary>
        /// Shows a message from a worker thread.
        /// </summary>
        void ShowWorkerError(string text)
        {
            Invoke(new MethodInvoker(delegate { MessageBox.Show(this, text, "Error"); }));
        }

        /// <summary>
        /// Ends this instance from a worker thread (a new one has been started), so no thread
        /// goes on writing.
        /// </summary>
        void ExitForRestart()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs a program with its arguments.
        /// </summary>
        void startcmd(string file, string args)
        {
            Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
        }

        /// <summary>
        /// Address of the first element of an array handed to the native library. The array is
        /// pinned once, so the collector cannot move it while native code reads it; the arrays of
        /// the previous run are let go when a new run asks.
        /// </summary>
        IntPtr At(Array a)
        {
            lock (pinned)
            {
                if (pinnedfor != threads)
                {
                    foreach (GCHandle h in pinned.Values) h.Free();
                    pinned.Clear();
                    pinnedfor = threads;
                }
                if (!pinned.ContainsKey(a)) pinned[a] = GCHandle.Alloc(a, GCHandleType.Pinned);
                return pinned[a].AddrOfPinnedObject();
            }
        }
    }
}
