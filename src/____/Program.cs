using System;
using System.Windows.Forms;

namespace 测绘截图
{
    static class Program
    {
        /// <summary>
        /// Starts the window. The argument "Batch" (given by the program itself when it restarts
        /// after failed native calls) makes the window run the batch list again once loaded.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
