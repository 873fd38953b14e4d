using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace X3000_ControlCenterFunction
{
    /// <summary>
    /// Diese Klasse stellt Methoden zur Verfügung um aufgabenplanungsaufgaben abzufragen und zu erstellen
    /// </summary>
    /// <requirements>
    /// Administratorenrechte
    /// X3000TaskService.exe im Programmordner
    /// .NET-Framework 4.0
    /// </requirements>
    public class TaskSchedulerClient : IDisposable
    {
        // Pfad für die XML-Datei
        private readonly string _xmlPath = Directory.GetCurrentDirectory() + "\\task" + DateTime.Now.ToString("mmssfff") + ".xml";

        /// <summary>
        /// Erstellt oder aktualisiert eine Aufgabe mit den angegebenen Namen und Eigenschaften
        /// </summary>
        /// <param name="taskName">Name des Tasks incl. Pfad z.B.: "\Microsoft\MyTask"</param>
        /// <param name="xml">XML-Daten des Tasks</param>
        public void Create(string taskName, string xml)
        {
            // XML-Daten in die Datei schreiben
            File.WriteAllText(_xmlPath, xml);

            /* CODEABSCHNITT DER IM AUSNAHMEFALLE ODER NORMAL AUSGEFUEHRT WIRD -------------- */
            using (var proc = new Process())
            {
                // The task helper is resolved against the current directory, like the XML file
                // path.
                proc.StartInfo.FileName = Directory.GetCurrentDirectory() + "\\X3000TaskService.exe";
                proc.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                proc.StartInfo.Arguments = "create " + QuoteArgument(taskName) + " -path=" + QuoteArgument(_xmlPath);
                proc.StartInfo.Verb = "runas";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                proc.StartInfo.UseShellExecute = true;

                // Starten
                proc.Start();
                // The temporary XML file stays on disk after the helper exits and is removed only
                // by Dispose.
                proc.WaitForExit();
                // Any nonzero exit code from the helper is reported in hex as a failure.
                if (proc.ExitCode != 0) throw new Exception(String.Format("Der Task {0} konnte nicht erstellt werden. ExitCode {1}", taskName, "0x" + proc.ExitCode.ToString("X")));
            }
            /* ENDE ------------------------------------------------------------------------- */
        }

        /// <summary>
        /// Löscht den Task mit dem angegebenen Namen
        /// </summary>
        /// <param name="taskName">Name des Tasks incl. Pfad z.B.: "\Microsoft\MyTask"</param>
        public void Delete(string taskName)
        {
            /* CODEABSCHNITT DER IM AUSNAHMEFALLE ODER NORMAL AUSGEFUEHRT WIRD -------------- */
            using (var proc = new Process())
            {
                // The delete path writes no XML file and uses only the task name.
                proc.StartInfo.FileName = Directory.GetCurrentDirectory() + "\\X3000TaskService.exe";
                proc.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                proc.StartInfo.Arguments = "delete " + QuoteArgument(taskName);
                proc.StartInfo.Verb = "runas";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                proc.StartInfo.UseShellExecute = true;

                // Starten
                proc.Start();
                // The call blocks until the elevated helper exits.
                proc.WaitForExit();
                if (proc.ExitCode != 0) throw new Exception(String.Format("Der Task {0} konnte nicht gelöscht werden. ExitCode {1}", taskName, "0x" + proc.ExitCode.ToString("X")));
            }
            /* ENDE ------------------------------------------------------------------------- */
        }

        /// <summary>
        /// Datenquellen freigeben
        /// </summary>
        public void Dispose()
        {
            // Wenn die XML-Datei noch existiert
            if (File.Exists(_xmlPath)) try { File.Delete(_xmlPath); } catch { }
        }

        /// <summary>
        /// Setzt einen Wert als einzelnes, korrekt maskiertes Kommandozeilenargument in Anführungszeichen
        /// </summary>
        /// <param name="value">Argumentwert</param>
        /// <returns>Maskiertes Argument</returns>
        private static string QuoteArgument(string value)
        {
            // Backslashes before a quote are doubled and the quote escaped so the task name
            // arrives as one intact argument.
            var escaped = Regex.Replace(value ?? String.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so a task path ending in a backslash does not
            // escape the closing quote.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
