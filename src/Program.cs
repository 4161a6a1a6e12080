using System;
using System.Windows.Forms;

namespace SampleExplorer
{
    static class Program
    {
        /// <summary>
        /// The folders and options on the command line are read by SampleLoader, which the main
        /// window creates.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainRibbonForm());
        }
    }
}
