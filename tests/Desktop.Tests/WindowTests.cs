/*
 * Checks the toolbar's help and manual buttons, and that the form keeps the values of its boxes,
 * checks and number controls across a close and reopen. The first two tests read what the harness
 * records or what a launched program writes; the last builds a second harness to see the saved
 * values.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// Jobs 7 and 8: the help window, the manual and the settings kept across a restart.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void HelpButtonOpensTheHelpWindow()
        {
            using (FormHarness h = new FormHarness())
            {
                // The harness records the opened window's name in Messages.
                h.Get<ToolStripButton>("toolStripButton8").PerformClick();
                h.Pump();
                Assert.Equal(new[] { "Form2" }, h.Messages);
            }
        }

        [Fact]
        public void ManualButtonHandsManualPdfToTheSystemOpener()
        {
            using (FormHarness h = new FormHarness())
            {
                // The program's folder holds manual.pdf; the opener found first on PATH records its argument.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manual.pdf"), h.Dir + "manual.pdf");
                // A shell script named xdg-open in the bin folder writes its first argument to
                // opened.txt. It needs a Unix shell, chmod and the colon PATH separator.
                string bin = h.Dir + "bin";
                Directory.CreateDirectory(bin);
                File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"$1\" > \"" + h.Dir + "opened.txt\"\n");
                System.Diagnostics.Process.Start("chmod", "+x " + bin + "/xdg-open").WaitForExit();
                string path = Environment.GetEnvironmentVariable("PATH");
                // PATH is process-wide, so it is put back in finally even when an assert fails.
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                try
                {
                    h.Get<ToolStripButton>("toolStripButton7").PerformClick();
                    // The opener runs in its own process, so the test polls for its output with a
                    // limit of 10. The manual is passed by its bare file name.
                    Assert.True(h.WaitFor(() => File.Exists(h.Dir + "opened.txt"), 10));
                    Assert.Equal("manual.pdf", File.ReadAllText(h.Dir + "opened.txt").Trim());
                }
                finally { Environment.SetEnvironmentVariable("PATH", path); }
            }
        }

        [Fact]
        public void SettingsTypedBeforeClosingAreBackAfterARestart()
        {
            using (FormHarness h = new FormHarness())
            {
                // One control of each kind is set: a text box, typed combo text, a check box,
                // decimal and integer number boxes, and a combo index.
                h.Type("textBox7", "a\t1\t2\r\nb\t3\t4");
                h.Type("comboBox2", "G");
                h.Type("comboBox1", "9999");
                h.Get<CheckBox>("checkBox7").Checked = false;
                h.Get<NumericUpDown>("numericUpDown9").Value = 0.125m;
                h.Get<NumericUpDown>("numericUpDown6").Value = 7;
                h.Get<ComboBox>("comboBox5").SelectedIndex = 2;
                h.Form.Close();
            }
            // The second harness, made with true, must show every value set before the first form
            // was closed.
            using (FormHarness h = new FormHarness(true))
            {
                Assert.Equal("a\t1\t2\r\nb\t3\t4", h.Get<TextBox>("textBox7").Text);
                Assert.Equal("G", h.Get<ComboBox>("comboBox2").Text);
                Assert.Equal("9999", h.Get<ComboBox>("comboBox1").Text);
                Assert.False(h.Get<CheckBox>("checkBox7").Checked);
                Assert.Equal(0.125m, h.Get<NumericUpDown>("numericUpDown9").Value);
                Assert.Equal(7, h.Get<NumericUpDown>("numericUpDown6").Value);
                Assert.Equal(2, h.Get<ComboBox>("comboBox5").SelectedIndex);
                h.Form.Close();
            }
        }
    }
}
