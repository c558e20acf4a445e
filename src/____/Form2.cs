/*
 * Builds the help window: a read-only, vertically scrolling multiline TextBox docked to fill a 520
 * by 360 client area, holding one paragraph per tab of the program, set once in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ISOLATION
{
    /// <summary>
    /// The help window: what each tab does, in order.
    /// </summary>
    public class Form2 : Form
    {
        public Form2()
        {
            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.Dock = DockStyle.Fill;
            // Paragraphs are joined with \r\n\r\n because a multiline TextBox starts a new line
            // only on a CRLF pair; a bare \n would not break the line.
            text.Text = "Geographic: one line per site, name<TAB>longitude<TAB>latitude; writes D.bin (plain and/or ln(1+d) distances in metres).\r\n\r\n"
                + "Genetic: stacked square matrices, each headed by its name and the site names; writes G.bin (plain and/or d/(1-d)).\r\n\r\n"
                + "Barrier: stacked square integer matrices and one weight line per matrix (\"name: w1, w2\"); writes B.bin with one matrix per weight combination.\r\n\r\n"
                + "Landscape: GeoTIFF layers with their transforms and weights, the sites and the window; writes L.bin with least-cost distances.\r\n\r\n"
                + "Data: import a custom matrix file, view, export and delete data files.\r\n\r\n"
                + "Mantel: choose X, Y, covariates, A and groups, the permutations and the range; Test writes \"mantel XY[.Z...].txt\"; FDR and Bonferroni summarise it.";
            Controls.Add(text);
            Text = "Help";
            ClientSize = new Size(520, 360);
            // CenterParent applies when the form is shown with an owner, as ShowDialog gives it;
            // otherwise Windows chooses the position.
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
