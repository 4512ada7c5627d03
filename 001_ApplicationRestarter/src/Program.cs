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

            var arguments = string.Empty;

            foreach (var arg in args)
            {
                arguments += "[" + arg + "]";
            }

            var processName = string.Empty;

            // Only names containing ".appref-ms" or ".EXE", matched case-sensitively, give a
            // process name; otherwise it stays empty.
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
                Procs = Process.GetProcessesByName(processName);

                foreach (Process ps in Procs)
                {
                    ps.Kill();
                    // Wait for each copy to exit, so the relaunch below does not start while an
                    // old instance still holds the application.
                    ps.WaitForExit();
                }

                // This check runs after the kill loop, so extra arguments still stop running
                // copies but nothing is relaunched.
                if (args.Length != 1)
                {
	                throw new Exception("You must Specify a full path to a valid application to use this program.");
                }

                var filename = args[0];
                Process.Start(filename);
            }
            catch (Exception)
            {
            }
        }
    }
}
