/*
 * Appends timestamped, tab-separated activity lines to a text file per month under the user's
 * local application data folder. Write builds the path from Folder on every call and creates the
 * directory if needed. A private lock makes appends from several threads of the process run one at
 * a time, so their lines never interleave. File and permission errors are swallowed, so a failed
 * log write never interrupts the caller.
 */
using System;
using System.IO;

namespace RalneRa
{
    /// <summary>
    /// Local log of Ask Ferox activity. Each line records when it was
    /// written, who asked, what kind of entry it is and its text.
    /// </summary>
    public static class AskFeroxLog
    {
        /// <summary>One file per month, under the usual Ferox folder.</summary>
        public static string Folder
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Ferox",
                    "AskFerox");
            }
        }

        /// <summary>Appends one line. Never throws on file errors.</summary>
        public static void Write(string user, string kind, string text)
        {
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(Folder);
                    string path = Path.Combine(Folder,
                        "AskFerox-" + DateTime.Now.ToString("yyyy-MM") + ".log");
                    // Carriage returns and line feeds in the text become spaces, so each entry
                    // stays on one physical line. For example "a\r\nb" becomes "a  b". Null text
                    // is logged as empty.
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        + "\t" + user + "\t" + kind + "\t"
                        + (text ?? "").Replace("\r", " ").Replace("\n", " ")
                        + Environment.NewLine;
                    File.AppendAllText(path, line);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static readonly object Sync = new object();
    }
}
