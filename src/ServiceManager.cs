using System;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace X3000_ControlCenterFunction
{
    /// <summary>
    /// Stellt Funktionen zum Starten und Stoppen des X3000 Control Center Service zur Verfügung
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// Startet den Service
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <param name="timeout">Timeoutwert in Sekunden, maximale Zeit die gewartet wird bis der Dienst gestartet wird</param>
        /// <returns>Task-Ausloeser</returns>
        /// <remarks>Die Ausführung dieser Methode stellt der Dienst 1 Sekunde an um den Start abzuschließen</remarks>
        /// <requirements>
        /// .NET-Framework 4.0
        /// - EnterpriseServices
        /// ProcessViewer: Administratorenrechte
        /// </requirements>
        public static async Task StartServiceAsync(string serviceName, int timeout = 60)
        {
            // Service
            var s = default(ServiceController);

            // Wenn der uebergebene Dienstname null oder leer ist
            if (String.IsNullOrEmpty(serviceName)) throw new ArgumentException("Dienstname wurde nicht angegeben", "serviceName");

            // Dienst holen
            s = ServiceController.GetServices().FirstOrDefault(service => (service.ServiceName == serviceName));

            // Wenn der Dienst nicht existiert
            if (s == null) throw new Exception("Dienst '" + serviceName + "' ist kein installierter Dienst");

            // WaitForStatus blocks the calling thread for up to timeout seconds per wait; the
            // async signature does not make these waits asynchronous, only the 1-second sleeps.
            try
            {
                // Wenn der Dienst gerade anhält
                if (s.Status == ServiceControllerStatus.PausePending)
                {
                    // Warten bis der Dienst Angehalten oder angehalten wurd
                    s.WaitForStatus(ServiceControllerStatus.Paused, new TimeSpan(0, 0, timeout));
                    // The extra second gives the service time to settle after reaching Paused
                    // before Status is read again below; it runs on a pool thread so the caller is
                    // not blocked for that second.
                    await Task.Factory.StartNew(() => System.Threading.Thread.Sleep(1000));
                }

                // Wenn der Dienst gerade stoppt
                if (s.Status == ServiceControllerStatus.StopPending)
                {
                    // Warten bis der dienst angehalten wurde
                    s.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, timeout));
                    // Same settling pause after Stopped, so the next Status check sees the final
                    // state rather than a lingering pending one.
                    await Task.Factory.StartNew(() => System.Threading.Thread.Sleep(1000));
                }

                // Wenn der Dienst angehalten oder gestoppt ist
                if (s.Status == ServiceControllerStatus.Stopped || s.Status == ServiceControllerStatus.Paused)
                {
                    // Startinformationen
                    using (var proc = new Process())
                    {
                        // The helper is resolved against the current directory, not the assembly
                        // folder, so the caller must keep the working directory set to the program
                        // folder.
                        proc.StartInfo.FileName = Directory.GetCurrentDirectory() + "\\X3000ServiceController.exe";
                        proc.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                        // The service name is quoted so names with spaces or quotes reach the
                        // helper as one argument.
                        proc.StartInfo.Arguments = "start " + QuoteArgument(serviceName);
                        // "runas" requests elevation and only takes effect with UseShellExecute
                        // set to true; a declined consent prompt makes Start throw instead of
                        // returning an exit code.
                        proc.StartInfo.Verb = "runas";
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                        proc.StartInfo.UseShellExecute = true;

                        // Starten
                        proc.Start();
                        // Waiting for the helper's exit is required before reading ExitCode; any
                        // nonzero code is reported in hex, e.g. 5 becomes 0x5.
                        proc.WaitForExit();
                        if (proc.ExitCode != 0) throw new Exception(String.Format("Dienst {0} konnte nicht gestartet werden. ExitCode 0x{1:X}", serviceName, proc.ExitCode));
                    }
                }

                // Warten bis der Dienst gestartet wurde
                s.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, timeout));
            }
            catch (System.ServiceProcess.TimeoutException t) { throw new Exception(String.Format("Dienst '{0}' reagierte nicht innerhalb der angeforderten Zeitspanne (Timeout: {1}s", serviceName, timeout), t); }
        }

        /// <summary>
        /// Stoppt den Service
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <param name="timeout">Timeoutwert in Sekunden, maximale Zeit die gewartet wird bis der Dienst gestoppt wird</param>
        /// <returns>Task-Ausloeser</returns>
        /// <remarks>Die Ausführung dieser Methode stellt Der Dienst 1 Sekunde an um das Stoppen abzuschließen</remarks>
        /// <requirements>
        /// .NET-Framework 4.0
        /// - EnterpriseServices
        /// ProcessViewer: Administratorenrechte
        /// </requirements>
        public static async Task StopServiceAsync(string serviceName, int timeout = 60)
        {
            // Service
            var s = default(ServiceController);

            // Wenn der uebergebene Dienstname null oder leer ist
            if (String.IsNullOrEmpty(serviceName)) throw new ArgumentException("Dienstname wurde nicht angegeben", "serviceName");

            // Dienst holen
            s = ServiceController.GetServices().FirstOrDefault(service => (service.ServiceName == serviceName));

            // Wenn der Dienst nicht existiert
            if (s == null) throw new Exception("Dienst '" + serviceName + "' ist kein installierter Dienst");

            // A StartPending service is first waited into Running so it can then be stopped; a
            // service already Stopped skips the helper and only passes the final wait.
            try
            {
                // Wenn der Dienst gerade anhält
                if (s.Status == ServiceControllerStatus.PausePending)
                {
                    // Warten bis der Dienst Angehalten oder angehalten wurd
                    s.WaitForStatus(ServiceControllerStatus.Paused, new TimeSpan(0, 0, timeout));
                    // Settling pause after Paused before re-reading Status, as in the start path.
                    await Task.Factory.StartNew(() => System.Threading.Thread.Sleep(1000));
                }

                // Wenn der Dienst gerade startet
                if (s.Status == ServiceControllerStatus.StartPending)
                {
                    // Warten bis der dienst gestartet wurde
                    s.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, timeout));
                    // Settling pause after Running so the stop request is not sent while the
                    // service is still finishing its start.
                    await Task.Factory.StartNew(() => System.Threading.Thread.Sleep(1000));
                }

                // Wenn der Dienst läuft oder angehalten ist
                if (s.Status == ServiceControllerStatus.Running || s.Status == ServiceControllerStatus.Paused)
                {
                    // Startinformationen
                    using (var proc = new Process())
                    {
                        // Same helper program as for starting, located in the current directory.
                        proc.StartInfo.FileName = Directory.GetCurrentDirectory() + "\\X3000ServiceController.exe";
                        proc.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                        proc.StartInfo.Arguments = "stop " + QuoteArgument(serviceName);
                        proc.StartInfo.Verb = "runas";
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                        proc.StartInfo.UseShellExecute = true;

                        // Starten
                        proc.Start();
                        // The helper must exit before its code is read; any nonzero code raises an
                        // exception.
                        proc.WaitForExit();
                        if (proc.ExitCode != 0) throw new Exception(String.Format("Dienst {0} konnte nicht gestoppt werden. ExitCode 0x{1:X}", serviceName, proc.ExitCode));
                    }
                }

                // Warten bis der Dienst gestoppt wurde
                s.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, timeout));
            }
            catch (System.ServiceProcess.TimeoutException t) { throw new Exception(String.Format("Dienst '{0}' reagierte nicht innerhalb der angeforderten Zeitspanne (Timeout: {1}s", serviceName, timeout), t); }
        }

        /// <summary>
        /// Installiert einen Dienst
        /// </summary>
        /// <param name="serviceAssembly">Pfad der Dienstassembly</param>
        /// <returns>Task-Ausloeser</returns>
        /// <requirements>
        /// .NET-Framework 4.0
        /// ProcessViewer: Administratorenrechte
        /// </requirements>
        public static async Task InstallServiceAsync(string serviceAssembly)
        {
            // Dienst mit ServiceController installieren
            using (var proc = new Process())
            {
                // Installation goes through the same elevated helper; the assembly path is not
                // checked here, so a missing file surfaces only as a nonzero exit code.
                proc.StartInfo.FileName = Directory.GetCurrentDirectory() + "\\X3000ServiceController.exe";
                proc.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                proc.StartInfo.Arguments = "install " + QuoteArgument(serviceAssembly);
                proc.StartInfo.Verb = "runas";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                proc.StartInfo.UseShellExecute = true;

                // Starten
                proc.Start();
                // The method has no await, so it runs synchronously and blocks until the helper
                // exits.
                proc.WaitForExit();
                if (proc.ExitCode != 0) throw new Exception(String.Format("Dienst konnte nicht installiert werden. ExitCode 0x{0:X}", proc.ExitCode));
            }
        }

        /// <summary>
        /// Setzt einen Wert als einzelnes, korrekt maskiertes Kommandozeilenargument in Anführungszeichen
        /// </summary>
        /// <param name="value">Argumentwert</param>
        /// <returns>Maskiertes Argument</returns>
        private static string QuoteArgument(string value)
        {
            // Backslashes directly before a quote are doubled and the quote is escaped, e.g. a\"b
            // becomes a\\\"b, so the receiving parser restores the original text.
            var escaped = Regex.Replace(value ?? String.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote added next,
            // e.g. C:\dir\ becomes C:\dir\\.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
