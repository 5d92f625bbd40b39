/*
 * Runs the Log through one pass against the path in the first argument. It enables logging,
 * empties the folder, writes three lines and replaces the last one. Then it prints the text and
 * error flag, rotates a backup and lists the folder.
 */
using System;
using System.IO;
using MLOG;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args[0];
            Log.LogEnabled = true;
            Log log = Log.getInstance(path);

            // Empties the log file's folder, so the run starts from nothing.
            log.Clear();
            log.NewLine("example started");
            log.NewLine("this line is flagged as an error", true);
            log.NewLine("this line is replaced");
            // This overwrites the previous line, so the printed log shows three lines, not four.
            log.UpdateLine("example finished");

            Console.Write(log.GetLog());
            Console.WriteLine($"HasErrors: {log.HasErrors}");

            log.RotateBackup(path);
            Console.WriteLine("RotateBackup left: " + string.Join(", ", Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(path)))));
        }
    }
}
