using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OSGeo.GDAL;

namespace 测绘截图
{
    /// <summary>
    /// One combination of landscape layer weights, one weight per layer in sorted layer order. Its
    /// name is the weights joined by ",", as getbarrierpars names barrier combinations.
    /// </summary>
    public class landscapeparv
    {
        public string name;
        public double[] weights;
    }

    public partial class Form1
    {
        List<landscapeparv> landscapeparvn;

        /// <summary>
        /// Held while L.bin is written or its records are read, so the writes of several threads
        /// never interleave.
        /// </summary>
        readonly object lbinlock = new object();

        /// <summary>
        /// Reads the first band of a raster file as float[rows, cols]; shows a message and returns
        /// null when the file cannot be read.
        /// </summary>
        float[,] ReadTiff(string file)
        {
            Gdal.AllRegister();
            Dataset ds = Gdal.Open(file, Access.GA_ReadOnly);
            Band band = ds == null ? null : ds.GetRasterBand(1);
            int w = ds == null ? 0 : ds.RasterXSize, h = ds == null ? 0 : ds.RasterYSize;
            float[] buf = new float[w * h];
            if (band == null || band.ReadRaster(0, 0, w, h, buf, w, h, 0, 0) != CPLErr.CE_None)
            {
                if (ds != null) ds.Dispose();
                MessageBox.Show(string.Format("File '{0}' could not be read as a raster image.", file), "Error");
                return null;
            }
            ds.Dispose();
            float[,] mat = new float[h, w];
            Buffer.BlockCopy(buf, 0, mat, 0, buf.Length * 4);
            return mat;
        }

        /// <summary>
        /// The raw bytes of a grid, row after row; size is the byte width of one element (4 for float).
        /// </summary>
        byte[] tobin<T>(T[,] mat, int size) where T : struct
        {
            byte[] a = new byte[mat.Length * size];
            Buffer.BlockCopy(mat, 0, a, 0, a.Length);
            return a;
        }

        /// <summary>
        /// Enumerates every combination of one weight per layer into landscapeparvn, in the same
        /// order as getbarrierpars. bvs holds the weights chosen so far; header gets each name.
        /// </summary>
        void getlandscapepars(int lay, List<string> header, double[] bvs, string parv, List<barrier> b)
        {
            if (lay == b.Count)
            {
                header.Add(parv.Substring(1));
                landscapeparvn.Add(new landscapeparv() { name = parv.Substring(1), weights = (double[])bvs.Clone() });
                return;
            }
            foreach (double d in b[lay].weights)
            {
                bvs[lay] = d;
                getlandscapepars(lay + 1, header, bvs, parv + "," + d, b);
            }
        }

        /// <summary>
        /// A landscape worker: claims the combinations parstart…parend one at a time through the
        /// shared flags and computes each; progress +1 per combination. Arguments as button4_Click
        /// hands them: thread index, thread count, layers, combinations, sites, xm, xn, yn, ym,
        /// neighbourhood, parstart, parend, flags.
        /// </summary>
        void processlandscape(object o)
        {
            object[] a = (object[])o;
            int parstart = (int)a[10], parend = (int)a[11];
            bool[] tparsn = (bool[])a[12];
            for (int k = parstart; k <= parend; k++)
            {
                lock (tparsn)
                {
                    if (tparsn[k - parstart]) continue;
                    tparsn[k - parstart] = true;
                }
                computelandscape(a, k, false);
                Interlocked.Increment(ref progress);
            }
        }

        /// <summary>
        /// The Preview worker: computes the selected combination (argument 0), progress +1 per site
        /// pair and +1 at the end.
        /// </summary>
        void previewlandscape(object o)
        {
            object[] a = (object[])o;
            computelandscape(a, (int)a[0], true);
            Interlocked.Increment(ref progress);
        }

        /// <summary>
        /// Computes combination k on the resistance surface and writes its matrix to slot k of
        /// L.bin and its paths to expand record k. The record is: int neighbourhood, ints xm, xn,
        /// yn, ym, int site count, each site's column and row, then for each pair i &lt; j in order an
        /// int cell count and each cell's column and row from site i to site j.
        /// </summary>
        void computelandscape(object[] a, int k, bool perpair)
        {
            List<pos> posin = (List<pos>)a[4];
            int xm = (int)a[5], xn = (int)a[6], yn = (int)a[7], ym = (int)a[8], choice = (int)a[9];
            float[,] cost = surface(((List<barrier>)a[2]).ConvertAll(t => t.mat2), ((List<landscapeparv>)a[3])[k].weights);
            posc[] sites = ToPosc(posin);
            List<int[]> paths = new List<int[]>();
            float[,] mat = leastcost(cost, sites, xm, xn, yn, ym, choice, paths, perpair);
            BinaryWriter bw = new BinaryWriter(new MemoryStream());
            foreach (int v in new int[] { choice, xm, xn, yn, ym, sites.Length }) bw.Write(v);
            foreach (posc s in sites) { bw.Write((int)s.X); bw.Write((int)s.Y); }
            foreach (int[] p in paths)
            {
                bw.Write(p.Length / 2);
                foreach (int v in p) bw.Write(v);
            }
            lock (lbinlock)
            {
                WriteMatrixFile(mat, k, "L.bin");
                WriteMatrixExpand(((MemoryStream)bw.BaseStream).ToArray(), k);
            }
        }

        /// <summary>
        /// The resistance surface: the weighted sum of the transformed layers.
        /// </summary>
        float[,] surface(List<float[,]> layers, double[] weights)
        {
            float[,] cost = new float[layers[0].GetLength(0), layers[0].GetLength(1)];
            for (int l = 0; l < layers.Count; l++)
                for (int i = 0; i < cost.GetLength(0); i++)
                    for (int j = 0; j < cost.GetLength(1); j++)
                        cost[i, j] += (float)(weights[l] * layers[l][i, j]);
            return cost;
        }

        /// <summary>
        /// Least-cost distances between every pair of sites (column X, row Y) over the cells of
        /// columns xm…xn and rows yn…ym, moving to 4 neighbours, or to 8 when choice is 1. A step
        /// costs the mean of its two cells times its length (1, or √2 for a diagonal). Each pair's
        /// path (column, row of every cell from site i to site j, pairs i &lt; j in order) is added
        /// to paths; with perpair, progress +1 per pair.
        /// </summary>
        float[,] leastcost(float[,] cost, posc[] sites, int xm, int xn, int yn, int ym, int choice, List<int[]> paths, bool perpair)
        {
            int w = xn - xm + 1, h = ym - yn + 1, n = sites.Length;
            int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 }, dy = { 0, 0, 1, -1, 1, -1, 1, -1 };
            int nb = choice == 1 ? 8 : 4;
            float[,] mat = new float[n, n];
            double[] dist = new double[w * h];
            int[] prev = new int[w * h];
            for (int i = 0; i < n - 1; i++)
            {
                for (int c = 0; c < dist.Length; c++) dist[c] = double.MaxValue;
                int src = ((int)sites[i].Y - yn) * w + (int)sites[i].X - xm;
                dist[src] = 0;
                prev[src] = -1;
                // Dijkstra; the set orders the open cells by distance, then by cell.
                SortedSet<Tuple<double, int>> open = new SortedSet<Tuple<double, int>>();
                open.Add(Tuple.Create(0.0, src));
                while (open.Count > 0)
                {
                    Tuple<double, int> m = open.Min;
                    open.Remove(m);
                    int cx = m.Item2 % w, cy = m.Item2 / w;
                    for (int d = 0; d < nb; d++)
                    {
                        int x = cx + dx[d], y = cy + dy[d];
                        if (x < 0 || x >= w || y < 0 || y >= h) continue;
                        double nd = m.Item1 + (cost[cy + yn, cx + xm] + cost[y + yn, x + xm]) / 2.0 * (d < 4 ? 1 : Math.Sqrt(2));
                        int c = y * w + x;
                        if (nd >= dist[c]) continue;
                        if (dist[c] != double.MaxValue) open.Remove(Tuple.Create(dist[c], c));
                        dist[c] = nd;
                        prev[c] = m.Item2;
                        open.Add(Tuple.Create(nd, c));
                    }
                }
                for (int j = i + 1; j < n; j++)
                {
                    int c = ((int)sites[j].Y - yn) * w + (int)sites[j].X - xm;
                    mat[i, j] = mat[j, i] = (float)dist[c];
                    List<int> p = new List<int>();
                    for (; c != -1; c = prev[c]) { p.Add(c / w + yn); p.Add(c % w + xm); }
                    p.Reverse();
                    paths.Add(p.ToArray());
                    if (perpair) Interlocked.Increment(ref progress);
                }
            }
            return mat;
        }

        /// <summary>
        /// Draws the surface of combination k as cost.png and the surface with its stored paths as
        /// path.png in dir, and shows path.png in pictureBox1. When choice differs from the
        /// neighbourhood the record was made with, the paths are worked out again with choice.
        /// </summary>
        void showpath(int k, int choice)
        {
            byte[] raster, rec;
            lock (lbinlock)
            {
                raster = ReadMatrixExpand(-1, "L.bin");
                rec = ReadMatrixExpand(k, "L.bin");
            }
            if (raster == null || rec == null) return;
            BinaryReader br = new BinaryReader(new MemoryStream(raster));
            int IY = br.ReadInt32(), IX = br.ReadInt32();
            string[] ws = listViewDouble1.Items[k].SubItems[2].Text.Split(',');
            List<float[,]> layers = new List<float[,]>();
            double[] weights = new double[ws.Length];
            for (int l = 0; l < ws.Length; l++)
            {
                weights[l] = double.Parse(ws[l]);
                float[,] t = new float[IX, IY];
                Buffer.BlockCopy(br.ReadBytes(IX * IY * 4), 0, t, 0, IX * IY * 4);
                layers.Add(t);
            }
            float[,] cost = surface(layers, weights);
            br = new BinaryReader(new MemoryStream(rec));
            int choice0 = br.ReadInt32(), xm = br.ReadInt32(), xn = br.ReadInt32(), yn = br.ReadInt32(), ym = br.ReadInt32();
            posc[] sites = new posc[br.ReadInt32()];
            for (int i = 0; i < sites.Length; i++) { sites[i].X = br.ReadInt32(); sites[i].Y = br.ReadInt32(); }
            List<int[]> paths = new List<int[]>();
            if (choice0 != choice) leastcost(cost, sites, xm, xn, yn, ym, choice, paths, false);
            else
                for (int p = 0; p < sites.Length * (sites.Length - 1) / 2; p++)
                {
                    int[] t = new int[br.ReadInt32() * 2];
                    for (int i = 0; i < t.Length; i++) t[i] = br.ReadInt32();
                    paths.Add(t);
                }
            // Low resistance is dark, high is light; small rasters are enlarged to about 400 pixels.
            float min = float.MaxValue, max = float.MinValue;
            foreach (float v in cost) { min = Math.Min(min, v); max = Math.Max(max, v); }
            Bitmap img = new Bitmap(IY, IX);
            for (int i = 0; i < IX; i++)
                for (int j = 0; j < IY; j++)
                {
                    int g = max > min ? (int)(255 * (cost[i, j] - min) / (max - min)) : 128;
                    img.SetPixel(j, i, Color.FromArgb(g, g, g));
                }
            int s = Math.Max(1, 400 / Math.Max(IX, IY));
            Bitmap bmp = new Bitmap(IY * s, IX * s);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.InterpolationMode = InterpolationMode.NearestNeighbor;
                gr.PixelOffsetMode = PixelOffsetMode.Half;
                gr.DrawImage(img, 0, 0, IY * s, IX * s);
                bmp.Save(dir + "cost.png");
                foreach (int[] p in paths)
                    for (int i = 0; i < p.Length; i += 2) gr.FillRectangle(Brushes.Red, p[i] * s, p[i + 1] * s, s, s);
                foreach (posc t in sites) gr.FillRectangle(Brushes.Blue, (int)t.X * s, (int)t.Y * s, s, s);
            }
            bmp.Save(dir + "path.png");
            img.Dispose();
            bmp.Dispose();
            // Loaded from a copy, so the file stays free to be deleted on the next selection.
            pictureBox1.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(dir + "path.png")));
        }

        /// <summary>
        /// Marks landscape row id "Y"; called from the worker threads, so the row is changed on the
        /// window's thread.
        /// </summary>
        void MarkLandscapeCalculated(int id)
        {
            listViewDouble1.BeginInvoke(new Action(() => { if (id < listViewDouble1.Items.Count) listViewDouble1.Items[id].SubItems[1].Text = "Y"; }));
        }
    }
}
