/*
 * Writes timestamped lines to one log file through a lazily created shared instance, and copies
 * files into numbered backups. getInstance must run first: it sets the static path, creates the
 * folder and, on every call, retargets the one instance to the new path. NewLine and UpdateLine
 * write only while the static LogEnabled is true, set HasErrors for error entries, and silently
 * drop any I/O exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MLOG
{
    public sealed class Log
    {
        private static volatile Log instance = null;
        private static object m_lock = new object();
        private static string logPath;
        public static bool LogEnabled = false;
        public bool HasErrors;

        private Log() { }

        public static Log getInstance(string logpath)
        {
            logPath = logpath.Trim();

            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(logpath))))
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logpath)));

            // Double-checked lock: the outer test skips locking once the instance exists, and the
            // inner test stops two racing threads from both creating one.
            if (instance == null)
            {
                lock (m_lock)
                {
                    if (instance == null)
                    {
                        instance = new Log();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Deletes all files in the folder of the current LogFile
        /// </summary>
        public void Clear()
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(logPath))))
                File.Delete(file);
        }

        /// <summary>
        /// Writes a new line in the Logfile with
        /// </summary>
        /// <param name="content">
        /// the given data</param>
        /// <param name="isError">
        /// - enables the HasErrors flag if set</param>
        public void NewLine(string content, bool isError = false)
        {
            if (LogEnabled)
            {
                if (isError == true)
                    HasErrors = true;

                try
                {
                    // The "s" format gives a sortable local timestamp to the second, followed by
                    // "; " and the content.
                    File.AppendAllText(logPath, $"{DateTime.Now:s}; {content}\r\n");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Updates the last line in the LogFile
        /// </summary>
        /// <param name="content">
        /// the given data</param>
        /// <param name="isError">
        /// - enables the HasErrors flag if set</param>
        public void UpdateLine(string content, bool isError = false)
        {
            if (LogEnabled)
            {
                if (isError == true)
                    HasErrors = true;

                try
                {
                    // The whole file is read and rewritten; a missing file or an empty one (index
                    // -1) throws inside the try, so nothing is written.
                    string[] lines = File.ReadAllLines(logPath);
                    lines[lines.Length - 1] = $"{DateTime.Now:s}; {content}";
                    File.WriteAllLines(logPath, lines);
                }
                catch
                {
                }
            }
        }

        public string GetLog()
        {
            // Unlike the writers, this ignores LogEnabled and lets a missing-file exception reach
            // the caller.
            return File.ReadAllText(logPath);
        }
        public void RotateBackup(string fullFileName, int maxBackups = 3, string extension = "bak")
        {
            if (File.Exists(fullFileName))
            {
                var dirName = Path.GetDirectoryName(Path.GetFullPath(fullFileName));
                // Only the last character is parsed, so only suffixes 0-9 count; backUps serves
                // only as a count.
                var backUpFiles = Directory.GetFiles(dirName, "*." + extension + "?");
                var backUps = new List<int>();
                foreach (var backupfile in backUpFiles)
                {
                    if (int.TryParse(backupfile.Last().ToString(), out var backup))
                    {
                        backUps.Add(backup);
                    }
                }

                // Copies run from the highest slot down so each backup moves before it is
                // overwritten. With maxBackups 3 and two backups, j starts at 3: bak2→bak3, then
                // bak1→bak2. With none, the loop is skipped.
                for (int j = Math.Min(maxBackups, backUps.Count + 1); j > 1; j--)
                {
                    string oldBak = Path.Combine(dirName, Path.GetFileNameWithoutExtension(fullFileName)) + $".{extension}{j - 1}";
                    string newBak = Path.Combine(dirName, Path.GetFileNameWithoutExtension(fullFileName)) + $".{extension}{j}";
                    if (File.Exists(oldBak))
                        File.Copy(oldBak, newBak, true);
                }
                string bak1 = Path.Combine(dirName, Path.GetFileNameWithoutExtension(fullFileName)) + "." + extension + "1";
                File.Copy(fullFileName, bak1, true);
            }
        }
    }
}
