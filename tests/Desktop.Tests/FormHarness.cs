using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Desktop.Tests
{
    /// <summary>
    /// A Form1 on a fresh temporary data folder (current directory and dir both point there),
    /// shown under Xvfb. Message boxes and other modal windows are closed as they appear: each is
    /// recorded in Messages ("caption: text" for message boxes, the form's type name otherwise)
    /// and answered with the next entry of Answers (OK when empty).
    /// </summary>
    public sealed class FormHarness : IDisposable
    {
        public readonly 测绘截图.Form1 Form;
        public readonly string Dir;
        public readonly List<string> Messages = new List<string>();
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        /// <summary>Called with each modal window before it is closed (e.g. to fill a file dialog).</summary>
        public Action<Form> OnModal;
        readonly HashSet<Form> answered = new HashSet<Form>();
        readonly Dictionary<FileDialog, string[]> chosen = new Dictionary<FileDialog, string[]>();
        readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 20 };
        readonly string olddir = Directory.GetCurrentDirectory();

        /// <param name="keepSettings">false: the settings saved by earlier forms are removed first.</param>
        public FormHarness(bool keepSettings = false)
        {
            if (!keepSettings) Registry.CurrentUser.DeleteSubKeyTree("Software\\" + Application.ProductName, false);
            Dir = Path.Combine(Path.GetTempPath(), "desktop-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Dir);
            Form = new 测绘截图.Form1();
            Directory.SetCurrentDirectory(Dir);
            Set("dir", Dir);
            closer.Tick += CloseModals;
            closer.Start();
            Form.Show();
            Pump();
            Call("ListBinFiles");
        }

        /// <summary>
        /// Records each modal window once and answers it after this tick, so that a window the
        /// answer opens in turn is met by a later tick.
        /// </summary>
        void CloseModals(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f == Form || !f.Visible || !answered.Add(f)) continue;
                f.VisibleChanged += Forget;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    string text = f.GetType().GetFields(Hidden).Where(x => x.FieldType == typeof(string))
                        .Select(x => (string)x.GetValue(f)).FirstOrDefault(x => !string.IsNullOrEmpty(x) && x != f.Text);
                    Messages.Add(f.Text + ": " + text);
                }
                else Messages.Add(f.GetType().Name);
                f.BeginInvoke(new MethodInvoker(() => Answer(f)));
            }
        }

        void Forget(object sender, EventArgs e)
        {
            Form f = (Form)sender;
            if (f.Visible) return;
            answered.Remove(f);
            f.VisibleChanged -= Forget;
        }

        void Answer(Form f)
        {
            OnModal?.Invoke(f);
            FileDialog d = chosen.Keys.FirstOrDefault(x => typeof(CommonDialog).GetField("form", Hidden).GetValue(x) == f);
            if (d != null)
            {
                // Types the names into the dialog's file name box and presses its Open button.
                ((Control)typeof(FileDialog).GetField("fileNameComboBox", Hidden).GetValue(d)).Text = string.Join(" ", chosen[d].Select(x => "\"" + x + "\""));
                chosen.Remove(d);
                ((Button)typeof(FileDialog).GetField("openSaveButton", Hidden).GetValue(d)).PerformClick();
            }
            else if (f.Visible) f.DialogResult = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.OK;
        }

        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        static FieldInfo Field(string name)
        {
            return typeof(测绘截图.Form1).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        }

        public T Get<T>(string name) { return (T)Field(name).GetValue(Form); }

        public void Set(string name, object value) { Field(name).SetValue(Form, value); }

        /// <summary>Invokes a member of Form1 by name, then runs the pending messages.</summary>
        public object Call(string name, params object[] args)
        {
            MethodInfo m = typeof(测绘截图.Form1).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length && x.GetParameters().Zip(args, (p, a) =>
                    a == null || (p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType).IsInstanceOfType(a)).All(ok => ok));
            try { return m.Invoke(Form, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
            finally { Pump(); }
        }

        /// <summary>Sets the text of a text box or combo box as if typed.</summary>
        public void Type(string control, string text) { Get<Control>(control).Text = text; Pump(); }

        /// <summary>Brings the tab holding the control to front, as a user would before using it.</summary>
        public T Front<T>(string control) where T : Control
        {
            T c = Get<T>(control);
            Get<TabControl>("tabControl1").SelectedTab = (TabPage)c.Parent;
            Pump();
            return c;
        }

        /// <summary>Clicks a button on its tab.</summary>
        public void Click(string button)
        {
            Front<Button>(button).PerformClick();
            Pump();
        }

        /// <summary>Selects row index of a list view on its tab.</summary>
        public void Select(string listView, int index)
        {
            Front<ListView>(listView).Items[index].Selected = true;
            Pump();
        }

        /// <summary>The next time the file dialog (a Form1 field) opens, it answers OK with these files of Dir.</summary>
        public void ChooseFiles(string dialog, params string[] files)
        {
            Get<FileDialog>(dialog).InitialDirectory = Dir;
            chosen[Get<FileDialog>(dialog)] = files;
        }

        public void Pump() { Application.DoEvents(); }

        /// <summary>
        /// Reads a matrix file as laid out by CreateMatrixFile/WriteMatrixFile: the header lines
        /// (names, matrix names, factor names), each slot's written flag and its matrix.
        /// </summary>
        public static double[][,] ReadBin(string file, out string[] lines, out bool[] written)
        {
            using (BinaryReader br = new BinaryReader(File.OpenRead(file)))
            {
                int count = br.ReadInt32(), size = br.ReadInt32(), start = br.ReadInt32();
                lines = System.Text.Encoding.UTF8.GetString(br.ReadBytes(start - 12)).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                double[][,] m = new double[count][,];
                written = new bool[count];
                for (int i = 0; i < count; i++)
                {
                    written[i] = br.ReadBoolean();
                    m[i] = new double[size, size];
                    Buffer.BlockCopy(br.ReadBytes(size * size * 8), 0, m[i], 0, size * size * 8);
                }
                return m;
            }
        }

        /// <summary>Runs the messages until done() holds (worker threads, timers); false on timeout.</summary>
        public bool WaitFor(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Pump();
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            closer.Stop();
            Form.Dispose();
            Directory.SetCurrentDirectory(olddir);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
