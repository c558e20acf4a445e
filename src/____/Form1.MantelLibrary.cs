using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace 测绘截图
{
    public partial class Form1
    {
        /// <summary>Handle of the Mantel library taken by LoadLibraryMantel, freed after each run.</summary>
        IntPtr MantelDll;

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        static extern IntPtr LoadLibrary(string file);

        [DllImport("kernel32")]
        static extern bool FreeLibrary(IntPtr module);

        [DllImport("mantel", EntryPoint = "mantel")]
        static extern void mantel_SSE(IntPtr x, IntPtr y, IntPtr z1, IntPtr z2, IntPtr z3, IntPtr z4, IntPtr z5, IntPtr z6, IntPtr z7, IntPtr z8, IntPtr z9, IntPtr z10,
            out double r, out double p, out double r2, int minperm, int maxperm, int permstep, int n, IntPtr a, IntPtr groups);

        [DllImport("mantel")]
        static extern void srand_SSE();

        [DllImport("mantelcuda")]
        static extern void srand_CUDA();

        [DllImport("mantelcuda")]
        static extern int mantel_CUDA(int device, int blocks, int threads, int type,
            IntPtr x, IntPtr y, IntPtr z1, IntPtr z2, IntPtr z3, IntPtr z4, IntPtr z5, IntPtr z6, IntPtr z7, IntPtr z8, IntPtr z9, IntPtr z10,
            out double r, out double p, out double r2, int minperm, int maxperm, int permstep, int n, IntPtr a, IntPtr groups);

        [DllImport("mantelcuda")]
        static extern int devices_CUDA(StringBuilder names, int size);

        /// <summary>On a graphics-device thread: device number, blocks, threads per block, type (the three
        /// numbers of textBox11); null on the CPU threads.</summary>
        [ThreadStatic]
        static int[] cudadevice;

        /// <summary>The Mantel test of processmantel, run by the Mantel library, or by the graphics device
        /// when the thread is processmantel_CUDA's; a device failure throws, which counts as a failed try.</summary>
        void mantel(IntPtr x, IntPtr y, IntPtr z1, IntPtr z2, IntPtr z3, IntPtr z4, IntPtr z5, IntPtr z6, IntPtr z7, IntPtr z8, IntPtr z9, IntPtr z10,
            out double r, out double p, out double r2, int minperm, int maxperm, int permstep, int n, IntPtr a, IntPtr groups)
        {
            if (cudadevice == null)
                mantel_SSE(x, y, z1, z2, z3, z4, z5, z6, z7, z8, z9, z10, out r, out p, out r2, minperm, maxperm, permstep, n, a, groups);
            else if (mantel_CUDA(cudadevice[0], cudadevice[1], cudadevice[2], cudadevice[3], x, y, z1, z2, z3, z4, z5, z6, z7, z8, z9, z10,
                out r, out p, out r2, minperm, maxperm, permstep, n, a, groups) != 0)
                throw new ExternalException("Graphics device " + (cudadevice[0] + 1) + " failed.");
        }

        /// <summary>Loads the Mantel library by name into MantelDll; with devices true the device list in
        /// toolStripComboBox1 is read again too.</summary>
        void LoadLibraryMantel(bool devices)
        {
            MantelDll = LoadLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mantel.dll"));
            if (devices) ListDevices();
        }

        /// <summary>Fills toolStripComboBox1 with the graphics devices as "1: name", "2: name"...</summary>
        void ListDevices()
        {
            StringBuilder names = new StringBuilder(4096);
            int count = devices_CUDA(names, names.Capacity);
            string[] name = names.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            toolStripComboBox1.Items.Clear();
            for (int i = 0; i < count; i++) toolStripComboBox1.Items.Add((i + 1) + ": " + name[i]);
            if (count > 0) toolStripComboBox1.SelectedIndex = 0;
        }

        /// <summary>Graphics-device thread of button5_Click: slots 45…48 of its 53 are the device number,
        /// blocks, threads per block and type; the other 49 are processmantel's, which runs the work with
        /// mantel sent to the device.</summary>
        void processmantel_CUDA(object par)
        {
            object[] parm = (object[])par;
            cudadevice = new int[] { (int)parm[45], (int)parm[46], (int)parm[47], (int)parm[48] };
            object[] cpu = new object[49];
            Array.Copy(parm, cpu, 45);
            Array.Copy(parm, 49, cpu, 45, 4);
            processmantel(cpu);
        }
    }
}
