using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace 测绘截图
{
    /// <summary>
    /// One Mantel test result: id, R, P, R2 as read from a results file.
    /// </summary>
    public class PR
    {
        public int id;
        public double R;
        public double P;
        public double R2;

        public PR(int id, double R, double P, double R2)
        {
            this.id = id;
            this.R = R;
            this.P = P;
            this.R2 = R2;
        }

        /// <summary>
        /// FDR step: the p-value is multiplied by n/rank.
        /// </summary>
        public void adjust(double factor)
        {
            P *= factor;
        }

        public string ToString(string format)
        {
            return "  #" + id + ": R=" + R.ToString(format) + ", P=" + P.ToString(format) + ", R2=" + R2.ToString(format);
        }
    }

    /// <summary>
    /// One barrier matrix (B.bin) or one landscape layer (L.bin) with its weight choices.
    /// </summary>
    public class barrier
    {
        public string name;
        public Dictionary<string, string> pars = new Dictionary<string, string>();
        public List<double> weights;
        public int[,] mat;
        public float[,] mat2;
        public double xrange1;
        public double xrange2;
    }

    /// <summary>
    /// A sampling site.
    /// </summary>
    public class pos
    {
        public string name;
        public double X;
        public double Y;

        public pos(string name, double X, double Y)
        {
            this.name = name;
            this.X = X;
            this.Y = Y;
        }
    }

    /// <summary>
    /// A ListView that paints through a back buffer, so worker updates do not flicker.
    /// </summary>
    public class ListViewDouble : ListView
    {
        public ListViewDouble()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            UpdateStyles();
        }
    }

    public partial class Form1
    {
        public struct posc
        {
            public double X;
            public double Y;
        }
    }
}
