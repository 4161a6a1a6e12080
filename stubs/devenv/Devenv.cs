// A stand-in for Visual Studio's devenv.exe, which these machines lack. It opens nothing: it
// appends the arguments it was started with, as one line, to a log named after itself beside it
// (devenv.log; VCSExpress.log for a copy named VCSExpress.exe), and exits.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SampleExplorer.Stubs
{
    public static class Devenv
    {
        public static int Main(string[] args)
        {
            string log = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".log");
            // Two starts at once would write over each other's line, so the log is taken in turn
            // through a lock file that only one of them can create.
            FileStream gate = null;
            while (gate == null)
            {
                try
                {
                    gate = new FileStream(log + ".lock", FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }
            using (gate)
            {
                File.AppendAllText(log, String.Join(" ", args) + Environment.NewLine);
            }
            return 0;
        }
    }
}
