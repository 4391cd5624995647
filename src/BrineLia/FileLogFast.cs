/*
 * Appends one timestamped line to a text file by reading any existing text, adding the line and
 * rewriting the whole file; isNew drops the old text.
 */
using System;
using System.IO;
using System.Text;

namespace BrineLia {
    public static class FileLogFast {
        public static void Write(string filename, string message,bool isNew=false) {
            string directory = Path.GetDirectoryName(filename);
            // An empty directory means a bare file name, so no folder is created.
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
            StringBuilder newFile = new StringBuilder();
            try {
                if (!isNew && File.Exists(filename)) {
                    newFile.Append(File.ReadAllText(filename));
                }
            } catch (FileNotFoundException) {

            }
            // The line reads "<short date> <short time>: message" in the current culture's
            // formats.
            newFile.AppendLine(String.Format("{0} {1}: {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), message));
            File.WriteAllText(filename, newFile.ToString());
        }
    }
}
