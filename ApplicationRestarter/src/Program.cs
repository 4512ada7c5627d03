/*
 * Stops every running process whose name matches the file given as the only argument, then starts
 * that file again. The process name is the file name with its .appref-ms or .EXE text removed. Any
 * failure is written to standard error and sets exit code 1.
 */
namespace ApplicationRestarter
{
    using System;
    using System.Diagnostics;
    using System.IO;

    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }

            var processName = string.Empty;

            // For C:\Apps\Tool.appref-ms the name becomes Tool; Contains and Replace are
            // case-sensitive here.
            if (Path.GetFileName(args[0]).Contains(".appref-ms"))
            {
                processName = Path.GetFileName(args[0]).Replace(".appref-ms", "");
            }
            else if (Path.GetFileName(args[0]).Contains(".EXE"))
            {
               processName = Path.GetFileName(args[0]).Replace(".EXE", "");
            }

            Process[] Procs;
            try
            {
                // Checked before the kill loop, so a call with extra arguments stops nothing.
                if (args.Length != 1)
                {
	                throw new Exception("You must Specify a full path to a valid application to use this program.");
                }

                Procs = Process.GetProcessesByName(processName);

                foreach (Process ps in Procs)
                {
                    try
                    {
                        ps.Kill();
                        // Waiting for the exit before the restart keeps the old copy from running
                        // alongside the new one.
                        ps.WaitForExit();
                    }
                    catch (InvalidOperationException)
                    {
                        // The copy exited after it was listed: nothing is left to stop.
                    }
                }

                // Started from the full argument path, not the stripped name.
                Process.Start(args[0]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
