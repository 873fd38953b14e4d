/*
 * Static helpers that manage a till installation on disk and the programs running from it, all
 * logging through one shared NLog logger. EndAll writes endall.bew into the till directory and
 * retries deleting the .bew, lock and DLL files there, returning true as soon as every one can be
 * removed. GetKassaVersion runs Kassa.exe with the argument ver and reads a version file;
 * KillAllProcesses force-ends a fixed list of process names. RegisterPsqlDLL installs two assembly
 * versions into the global assembly cache, and ClientWKCSetup copies setup files and folders from
 * the till directory into C:\wkckasse and C:\Kasseoff. The private copy, move and delete helpers
 * stop at the first failing file and report it through their Boolean result.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.EnterpriseServices.Internal;
using Microsoft.Win32;
using NLog;
using System.Threading.Tasks;
using System.Linq;

namespace X3000_ControlCenterFunction
{
    public class X3000
    {
        /// <summary>
        /// Zip asks NLog for the same logger name, so messages from both classes follow the same
        /// logging rules.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        /// Returns true once delbew deletes every matching file, and false if that still fails
        /// after about maxWaitTime milliseconds of one-second retries. A first attempt runs before
        /// endall.bew is written, so when nothing holds the files no signal file is created.
        /// Example: maxWaitTime 3000 gives three sleep-and-retry rounds, then one last logged
        /// attempt. With 0 or less, the loop is skipped and only that last attempt runs. Exceptions
        /// from Directory.GetFiles inside delbew, such as for a missing directory, are not caught
        /// and leave this method.
        /// </summary>
        public static async Task<Boolean> EndAll(string kassenverzeichnis, int maxWaitTime)
        {
            if(delbew(kassenverzeichnis, true))
            {
                return true;
            }

            // From here on, endall.bew stays in the till directory until delbew removes it with
            // the other *.bew files or deleteEndAllFile clears it at the end.
            createEndAllFile(kassenverzeichnis);
            int totaltime = 0;
            while (totaltime < maxWaitTime)
            {
                // The sleep runs inside a started task that is awaited, so the caller's thread is
                // not held during the second. Only totaltime, not the clock, counts the wait.
                await Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                });

                // Retries pass writeLog false, so each expected failure during the wait does not
                // add an error line.
                if (delbew(kassenverzeichnis, false))
                {
                    return true;
                }

                // delbew may already have deleted endall.bew, which matches *.bew, before failing
                // on a later file. Rewriting it keeps the signal in place for the next round.
                createEndAllFile(kassenverzeichnis);
                totaltime += 1000;
            }

            // This final attempt logs the file that still could not be deleted.
            if (delbew(kassenverzeichnis, true))
            {
                return true;
            }
            // Before reporting failure, endall.bew is removed so no stop signal is left in the
            // directory.
            deleteEndAllFile(kassenverzeichnis);
            logger.Warn("Es konnten nicht alle Kassenprogramme beendet werden");
            return false;
        }

        /// <summary>
        /// Deletes the signal file without an existence check. File.Delete does not throw for a
        /// missing file, and any other exception is only logged.
        /// </summary>
        private static void deleteEndAllFile(string kassenverzeichnis)
        {
            try
            {
                File.Delete(kassenverzeichnis + "\\endall.bew");
            }
            catch
            {
                logger.Error(String.Format("{0} kann nicht gelöscht werden", kassenverzeichnis + "\\endall.bew"));
            }
        }

        /// <summary>
        /// Creates or overwrites endall.bew with the single line ENDE. IO errors here are not
        /// caught and reach EndAll's caller.
        /// </summary>
        private static void createEndAllFile(string kassenverzeichnis)
        {
            using (StreamWriter sw = new StreamWriter(kassenverzeichnis + "\\endall.bew"))
            {
                sw.WriteLine("ENDE");
            }
        }

        /// <summary>
        /// Starts Kassa.exe with ver and returns the first line of C:\mfserver\version.txt, or null
        /// if that file is empty. Every failure ends in an exception: the process cannot start, it
        /// exits without producing the file, or it is still running after 5000 ms. The exit code is
        /// not inspected.
        /// </summary>
        public static string GetKassaVersion(string kassenverzeichnis)
        {
            string _tempFile = @"C:\mfserver\version.txt";
            // The old version.txt is removed first so a stale file cannot be read as this run's
            // result.
            if (File.Exists(_tempFile))
            {
                File.Delete(_tempFile);
            }

            string _kassePath = kassenverzeichnis + "\\Kassa.exe";
            // Falls back to a wkcsetup subfolder: inserting at the last backslash turns
            // D:\Kasse\Kassa.exe into D:\Kasse\wkcsetup\Kassa.exe. If neither file exists, the
            // original path is kept and Start fails below.
            if (!File.Exists(_kassePath) && File.Exists(_kassePath.Insert(_kassePath.LastIndexOf("\\"), "\\wkcsetup")))
            {
                _kassePath = _kassePath.Insert(_kassePath.LastIndexOf("\\"), "\\wkcsetup");
            }

            Process _kassaProcess = new Process();
            _kassaProcess.StartInfo.FileName = _kassePath;
            _kassaProcess.StartInfo.Arguments = "ver";
            // The working directory stays the till directory even when the executable comes from
            // wkcsetup.
            _kassaProcess.StartInfo.WorkingDirectory = kassenverzeichnis;
            try
            {
                logger.Info("Modul-START| File: " + _kassePath + " | Arg: ver | Working Directory: " + kassenverzeichnis);
                _kassaProcess.Start();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The start exception goes only to the log; the thrown exception carries just this
                // message.
                throw new Exception("Kassaversion konnte nicht ermittelt werden, der Kassa-Process konnte nicht gestartet werden");
            }

            // WaitForExit returns false on timeout without stopping the process, hence the
            // explicit kill below.
            if (_kassaProcess.WaitForExit(5000))
            {
                if (File.Exists(_tempFile))
                {
                    // ElementAtOrDefault(0) yields null instead of throwing when the file has no
                    // lines.
                    return File.ReadAllLines(_tempFile).ElementAtOrDefault(0);
                }
                throw new Exception("Kassaversion konnte nicht ermittelt werden, die Versionsdatei wurde nicht erstellt");
            }
            _kassaProcess.Kill();
            // Only the first process named maske001 is ended. A failure to kill it is logged and
            // does not replace the timeout exception thrown next.
            Process _winProcess = Process.GetProcessesByName("maske001").FirstOrDefault();
            if(_winProcess!=null)
            {
                try
                {
                    _winProcess.Kill();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            throw new Exception("Kassaversion konnte nicht ermittelt werden, der Kassa-Process wurde nicht automatisch nach 5s beendet");
        }

        /// <summary>
        /// Force-ends every running process under each listed name, one name after another. Names
        /// are given without the .exe extension, as GetProcessesByName expects. A single try covers
        /// the whole list, so the first Kill that throws, for example on a process that has just
        /// exited, skips all remaining names and the completion message, and only the error is
        /// logged.
        /// </summary>
        public static void KillAllProcesses()
        {
            try
            {
                Process[] kassaProcessList = Process.GetProcessesByName("KASSA");
                for (int i = 0; i < kassaProcessList.Length; i++)
                {
                    kassaProcessList[i].Kill();
                }

                Process[] x3000ProcessList = Process.GetProcessesByName("X3000");
                for (int i = 0; i < x3000ProcessList.Length; i++)
                {
                    x3000ProcessList[i].Kill();
                }

                Process[] maskeProcessList = Process.GetProcessesByName("MASKE");
                for (int i = 0; i < maskeProcessList.Length; i++)
                {
                    maskeProcessList[i].Kill();
                }

                Process[] transferProcessList = Process.GetProcessesByName("TRANSFER");
                for (int i = 0; i < transferProcessList.Length; i++)
                {
                    transferProcessList[i].Kill();
                }

                Process[] ordermanProcessList = Process.GetProcessesByName("ORDERMAN");
                for (int i = 0; i < ordermanProcessList.Length; i++)
                {
                    ordermanProcessList[i].Kill();
                }

                Process[] ordermanSolProcessList = Process.GetProcessesByName("ORDERMANSOL");
                for (int i = 0; i < ordermanSolProcessList.Length; i++)
                {
                    ordermanSolProcessList[i].Kill();
                }

                Process[] kdispProcessList = Process.GetProcessesByName("KDISP");
                for (int i = 0; i < kdispProcessList.Length; i++)
                {
                    kdispProcessList[i].Kill();
                }

                Process[] kundendisplayProcessList = Process.GetProcessesByName("Kundendisplay");
                for (int i = 0; i < kundendisplayProcessList.Length; i++)
                {
                    kundendisplayProcessList[i].Kill();
                }

                Process[] transferMonitorProcessList = Process.GetProcessesByName("TransferMonitor");
                for (int i = 0; i < transferMonitorProcessList.Length; i++)
                {
                    transferMonitorProcessList[i].Kill();
                }

                Process[] mailMessengerProcessList = Process.GetProcessesByName("PelrivexMailMessenger");
                for (int i = 0; i < mailMessengerProcessList.Length; i++)
                {
                    mailMessengerProcessList[i].Kill();
                }

                Process[] dateReminderProcessList = Process.GetProcessesByName("PelrivexDateReminder");
                for (int i = 0; i < dateReminderProcessList.Length; i++)
                {
                    dateReminderProcessList[i].Kill();
                }

                Process[] hogatexProcessList = Process.GetProcessesByName("IFHogatex");
                for (int i = 0; i < hogatexProcessList.Length; i++)
                {
                    hogatexProcessList[i].Kill();
                }

                Process[] mobileInterfacesProcessList = Process.GetProcessesByName("mobileinterfaces");
                for (int i = 0; i < mobileInterfacesProcessList.Length; i++)
                {
                    mobileInterfacesProcessList[i].Kill();
                }

                Process[] x3000InterfacesProcessList = Process.GetProcessesByName("X3000Interfaces");
                for (int i = 0; i < x3000InterfacesProcessList.Length; i++)
                {
                    x3000InterfacesProcessList[i].Kill();
                }

                Process[] x3000ReservierungProcessList = Process.GetProcessesByName("X3000Reservierung");
                for (int i = 0; i < x3000ReservierungProcessList.Length; i++)
                {
                    x3000ReservierungProcessList[i].Kill();
                }

                Process[] x3000BondisplayProcessList = Process.GetProcessesByName("X3000Bondisplay");
                for (int i = 0; i < x3000BondisplayProcessList.Length; i++)
                {
                    x3000BondisplayProcessList[i].Kill();
                }

                Process[] moduleinstellungenProcessList = Process.GetProcessesByName("Moduleinstellungen");
                for (int i = 0; i < moduleinstellungenProcessList.Length; i++)
                {
                    moduleinstellungenProcessList[i].Kill();
                }

                Process[] x3000ModuleinstellungenProcessList = Process.GetProcessesByName("X3000Moduleinstellungen");
                for (int i = 0; i < x3000ModuleinstellungenProcessList.Length; i++)
                {
                    x3000ModuleinstellungenProcessList[i].Kill();
                }

                Process[] transfermaskeProcessList = Process.GetProcessesByName("TRANSFERMASKE");
                for (int i = 0; i < transfermaskeProcessList.Length; i++)
                {
                    transfermaskeProcessList[i].Kill();
                }

                Process[] x3000FilialverwaltungExchangeProcessList = Process.GetProcessesByName("X3000FilialverwaltungExchange");
                for (int i = 0; i < x3000FilialverwaltungExchangeProcessList.Length; i++)
                {
                    x3000FilialverwaltungExchangeProcessList[i].Kill();
                }

                Process[] x3000FilialverwaltungtcpProcessList = Process.GetProcessesByName("X3000Filialverwaltungtcp");
                for (int i = 0; i < x3000FilialverwaltungtcpProcessList.Length; i++)
                {
                    x3000FilialverwaltungtcpProcessList[i].Kill();
                }

                logger.Info("Kill all possible X3000 Processes completed");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Es konnten nicht alle Processe beendet werden");
            }
        }

        /// <summary>
        /// Installs version 4.1 and then version 4.3 of the client assembly into the global
        /// assembly cache. Returns true only if each is afterwards reported as coming from the
        /// cache. Both versions are copied in turn to the same unversioned file name in a fresh
        /// temporary folder before GacInstall is called. Errors are logged and yield false rather
        /// than an exception.
        /// </summary>
        public static Boolean RegisterPsqlDLL(string workingdir)
        {
            // The suffix is minutes, seconds and milliseconds of the current time, so 12:34:56.789
            // gives Temp3456789 and calls made at different moments get different folders.
            string _tmpDir = workingdir + @"\Temp" + DateTime.Now.ToString("mmssfff");
            string _destPath = _tmpDir + "\\Pervasive.Data.SqlClient.dll";

            string _source41 = workingdir + @"\Pervasive.Data.SqlClient41.dll";
            string _source43 = workingdir + @"\Pervasive.Data.SqlClient43.dll";

            // Each source falls back to the wkcsetup subfolder, with the same insertion as
            // GetKassaVersion, only when the direct file is missing and the fallback file exists.
            if(!File.Exists(_source41))
            {
                if(File.Exists(_source41.Insert(_source41.LastIndexOf("\\"), "\\wkcsetup")))
                {
                    _source41 = _source41.Insert(_source41.LastIndexOf("\\"), "\\wkcsetup");
                }
            }
            if(!File.Exists(_source43))
            {
                if(File.Exists(_source43.Insert(_source43.LastIndexOf("\\"), "\\wkcsetup")))
                {
                    _source43 = _source43.Insert(_source43.LastIndexOf("\\"), "\\wkcsetup");
                }
            }

            // Set before the 4.3 step starts, so error messages name the 4.3 file once 4.1 has
            // passed, and the 4.1 file otherwise.
            Boolean isPsql43Err = false;
            try
            {
                System.IO.Directory.CreateDirectory(_tmpDir);

                Publish publish = new Publish();
                File.Copy(_source41, _destPath, true);
                publish.GacInstall(_destPath);
                // Success is judged by the GlobalAssemblyCache flag of the assembly loaded from
                // the source path, since GacInstall returns no result.
                if (Assembly.LoadFile(_source41).GlobalAssemblyCache)
                {
                    isPsql43Err = true;
                    // Overwrite is allowed, so the 4.1 copy in the temporary folder is replaced by
                    // 4.3.
                    File.Copy(_source43, _destPath, true);
                    publish.GacInstall(_destPath);
                    if (Assembly.LoadFile(_source43).GlobalAssemblyCache)
                    {
                        logger.Info(@"Pervasive.Data.SqlClient.dll v4.1 und v4.3 registriert");
                        return true;
                    }
                }

                // Reached when either flag check is false; the message names the failing file and
                // points to possibly missing user rights.
                logger.Error("Fehler beim Registrieren von " + (isPsql43Err ? _source43.Substring(_source43.LastIndexOf(@"\") + 1) : _source41.Substring(_source41.LastIndexOf(@"\") + 1)) + " (evt. fehlende Benutzerberechtigung)");
                return false;       
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Fehler beim Registrieren von " + (isPsql43Err ? _source43.Substring(_source43.LastIndexOf(@"\") + 1) : _source41.Substring(_source41.LastIndexOf(@"\") + 1)));
                return false;
            }
            finally
            {
                try
                {
                    // The temporary folder is removed on every exit path, including the successful
                    // return. Failures to delete it are ignored.
                    Directory.Delete(_tmpDir, true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Copies the installation from the till directory into the local folders C:\wkckasse and
        /// C:\Kasseoff, creating missing folders on both sides first. The steps are nested, so the
        /// first failing copy or delete stops everything after it. That step logs its own error,
        /// and the method then logs WKCSetup abgebrochen and returns false. Earlier steps are not
        /// undone. If kassenverzeichnis\wkcsetup does not exist, the first GetFiles throws instead
        /// of returning false.
        /// </summary>
        public static Boolean ClientWKCSetup(string kassenverzeichnis)
        {
            string wkcPath = @"C:\Kasseoff";
            string wkPath = @"C:\wkckasse";
            string ordermanPath = wkcPath + @"\Orderman";
            string ordermanSolPath = wkcPath + @"\OrdermanSol";
            string mobileInterfacesPath = wkcPath + @"\MobileInterfaces";

            string wkcSetupPath = kassenverzeichnis + @"\wkcsetup";
            string ordermanDirPath = kassenverzeichnis + @"\orderman";
            string ordermanSolDirPath = kassenverzeichnis + @"\ordermansol";
            string mobileInterfacesDirPath = kassenverzeichnis + @"\mobileinterfaces";

            // C:\wkckasse must exist before the first copy because copyFiles does not create its
            // destination.
            if(!Directory.Exists(wkPath))
            {
                System.IO.Directory.CreateDirectory(wkPath);
            }

            // Only top-level files are taken; subfolders of wkcsetup are not copied.
            if (copyFiles(Directory.GetFiles(wkcSetupPath, "*.*", SearchOption.TopDirectoryOnly), wkPath))
            {
                logger.Info(@"Dateien nach C:\wkckasse kopieren erfolgreich");
                // Folders on both sides are created up front, because later GetFiles calls throw
                // on missing source folders and copyFiles needs existing targets. Windows paths
                // are case-insensitive, so \psql and \kdisp used later refer to the PSQL and KDISP
                // folders made here.
                if (!Directory.Exists(wkcPath))
                {
                    System.IO.Directory.CreateDirectory(wkcPath);
                }

                if (!Directory.Exists(ordermanPath))
                {
                    System.IO.Directory.CreateDirectory(ordermanPath);
                }

                if (!Directory.Exists(ordermanSolPath))
                {
                    System.IO.Directory.CreateDirectory(ordermanSolPath);
                }

                if (!Directory.Exists(ordermanSolPath + @"\resources"))
                {
                    System.IO.Directory.CreateDirectory(ordermanSolPath + @"\resources");
                }

                if (!Directory.Exists(mobileInterfacesPath))
                {
                    System.IO.Directory.CreateDirectory(mobileInterfacesPath);
                }

                if (!Directory.Exists(wkcPath + @"\cashdrawer"))
                {
                    System.IO.Directory.CreateDirectory(wkcPath + @"\cashdrawer");
                }

                if (!Directory.Exists(wkcPath + @"\PSQL"))
                {
                    System.IO.Directory.CreateDirectory(wkcPath + @"\PSQL");
                }

                if (!Directory.Exists(wkcPath + @"\KDISP"))
                {
                    System.IO.Directory.CreateDirectory(wkcPath + @"\KDISP");
                }

                if (!Directory.Exists(wkcPath + @"\REPORTS"))
                {
                    System.IO.Directory.CreateDirectory(wkcPath + @"\REPORTS");
                }

                if (!Directory.Exists(wkcPath + @"\WAAGE"))
                {
                    System.IO.Directory.CreateDirectory(wkcPath + @"\WAAGE");
                }

                if (!Directory.Exists(wkcPath + @"\wkcsetup"))
                {
                    System.IO.Directory.CreateDirectory(wkcPath + @"\wkcsetup");
                }

                if (!Directory.Exists(ordermanDirPath))
                {
                    System.IO.Directory.CreateDirectory(ordermanDirPath);
                }

                if (!Directory.Exists(ordermanSolDirPath))
                {
                    System.IO.Directory.CreateDirectory(ordermanSolDirPath);
                }

                if (!Directory.Exists(ordermanSolDirPath + @"\resources"))
                {
                    System.IO.Directory.CreateDirectory(ordermanSolDirPath + @"\resources");
                }

                if (!Directory.Exists(mobileInterfacesDirPath))
                {
                    System.IO.Directory.CreateDirectory(mobileInterfacesDirPath);
                }

                if (!Directory.Exists(kassenverzeichnis + @"\cashdrawer"))
                {
                    System.IO.Directory.CreateDirectory(kassenverzeichnis + @"\cashdrawer");
                }

                if (!Directory.Exists(kassenverzeichnis + @"\KDISP"))
                {
                    System.IO.Directory.CreateDirectory(kassenverzeichnis + @"\KDISP");
                }

                if (!Directory.Exists(kassenverzeichnis + @"\REPORTS"))
                {
                    System.IO.Directory.CreateDirectory(kassenverzeichnis + @"\REPORTS");
                }

                if (!Directory.Exists(kassenverzeichnis + @"\waage"))
                {
                    System.IO.Directory.CreateDirectory(kassenverzeichnis + @"\waage");
                }

                // The orderman files are limited to these six extensions. Each pattern is copied
                // separately, and the && chain stops at the first failure.
                if (copyFiles(Directory.GetFiles(ordermanDirPath, "*.exe", SearchOption.TopDirectoryOnly), ordermanPath) &&
                    copyFiles(Directory.GetFiles(ordermanDirPath, "*.dll", SearchOption.TopDirectoryOnly), ordermanPath) &&
                    copyFiles(Directory.GetFiles(ordermanDirPath, "*.bly", SearchOption.TopDirectoryOnly), ordermanPath) &&
                    copyFiles(Directory.GetFiles(ordermanDirPath, "*.lay", SearchOption.TopDirectoryOnly), ordermanPath) &&
                    copyFiles(Directory.GetFiles(ordermanDirPath, "*.ini", SearchOption.TopDirectoryOnly), ordermanPath) &&
                    copyFiles(Directory.GetFiles(ordermanDirPath, "*.ico", SearchOption.TopDirectoryOnly), ordermanPath))
                {
                    logger.Info(@"Dateien nach C:\kasseoff\Orderman kopieren erfolgreich");
                    if (copyFiles(Directory.GetFiles(ordermanSolDirPath, "*.exe", SearchOption.TopDirectoryOnly), ordermanSolPath) &&
                        copyFiles(Directory.GetFiles(ordermanSolDirPath, "*.dll", SearchOption.TopDirectoryOnly), ordermanSolPath) &&
                        copyFiles(Directory.GetFiles(ordermanSolDirPath, "*.ini", SearchOption.TopDirectoryOnly), ordermanSolPath) &&
                        copyFiles(Directory.GetFiles(ordermanSolDirPath, "*.ico", SearchOption.TopDirectoryOnly), ordermanSolPath))
                    {
                        // The resources tree is mirrored in two passes: first every subfolder is
                        // created, then every file is copied into its matching place. For example,
                        // <till>\ordermansol\resources\img\a.png maps to
                        // C:\Kasseoff\OrdermanSol\resources\img\a.png by replacing the source
                        // prefix.
                        foreach (string resourceDirectory in Directory.GetDirectories(ordermanSolDirPath + @"\resources", "*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                if (!Directory.Exists(resourceDirectory.Replace(ordermanSolDirPath + @"\resources", ordermanSolPath + @"\resources")))
                                {
                                    System.IO.Directory.CreateDirectory(resourceDirectory.Replace(ordermanSolDirPath + @"\resources", ordermanSolPath + @"\resources"));
                                }
                            }
                            catch
                            {
                                logger.Error(String.Format(@"Ordner {0} kann nicht in C:\kasseoff\OrdermanSol erzeugt werden", resourceDirectory));
                                logger.Error("WKCSetup abgebrochen");
                                return false;
                            }
                        }

                        // Files are copied with overwrite, and the first failure aborts the whole
                        // setup at once with false.
                        foreach (string resourceFile in Directory.GetFiles(ordermanSolDirPath + @"\resources", "*.*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                System.IO.File.Copy(resourceFile, resourceFile.Replace(ordermanSolDirPath + @"\resources", ordermanSolPath + @"\resources"), true);
                            }
                            catch
                            {
                                logger.Error(String.Format(@"{0} kann nicht nach C:\kasseoff\OrdermanSol\ kopiert werden", resourceFile));
                                logger.Error("WKCSetup abgebrochen");
                                return false;
                            }
                        }
                        logger.Info(@"Dateien nach C:\kasseoff\OrdermanSol kopieren erfolgreich");
                        if (copyFiles(Directory.GetFiles(mobileInterfacesDirPath, "*.*", SearchOption.TopDirectoryOnly), mobileInterfacesPath))
                        {
                            // mobileWs.txt is optional. When present, it is copied to C:\Kasseoff
                            // under the name mobileWS.txt.
                            if (File.Exists(kassenverzeichnis + @"\mobileWs.txt"))
                            {
                                try
                                {
                                    File.Copy(kassenverzeichnis + @"\mobileWs.txt", wkcPath + @"\mobileWS.txt", true);
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex, String.Format(@"{0} kann nicht nach {1} kopiert werden", kassenverzeichnis + @"\mobileWs.txt", wkcPath + @"\mobileWS.txt"));
                                    logger.Error("WKCSetup abgebrochen");
                                    return false;
                                }
                            }
                            logger.Info(@"Dateien nach C:\kasseoff\MobileInterfaces kopieren erfolgreich");
                            if (copyFiles(Directory.GetFiles(kassenverzeichnis + @"\cashdrawer", "*.*", SearchOption.TopDirectoryOnly), wkcPath + @"\cashdrawer"))
                            {
                                logger.Info(@"Dateien nach C:\kasseoff\Cashdrawer kopieren erfolgreich");
                                // Removes kapr2*.mkd files from the local PSQL folder; finding no
                                // such files counts as success.
                                if (deleteFiles(Directory.GetFiles(wkcPath + @"\psql", @"kapr2*.mkd", SearchOption.TopDirectoryOnly)))
                                {
                                    logger.Info(@"Dateien in C:\kasseoff\PSQL löschen erfolgreich");
                                    // Copies the ring*.wav sound files into KDISP, then clears the
                                    // .txt and .log files there.
                                    if (copyFiles(Directory.GetFiles(kassenverzeichnis, @"ring*.wav", SearchOption.TopDirectoryOnly), wkcPath + @"\kdisp") && deleteFiles(Directory.GetFiles(wkcPath + @"\kdisp", @"*.txt", SearchOption.TopDirectoryOnly)) && deleteFiles(Directory.GetFiles(wkcPath + @"\kdisp", @"*.log", SearchOption.TopDirectoryOnly)))
                                    {
                                        logger.Info(@"Dateien aus C:\kasseoff\KDisp löschen erfolgreich");
                                        if (copyFiles(Directory.GetFiles(kassenverzeichnis + @"\reports", @"*.mrt", SearchOption.TopDirectoryOnly), wkcPath + @"\reports"))
                                        {
                                            logger.Info(@"Dateien nach C:\kasseoff\reports kopieren erfolgreich");
                                            // Only upwaage.gnt is taken; if it is missing, the
                                            // empty match list counts as success.
                                            if (copyFiles(Directory.GetFiles(kassenverzeichnis + @"\waage", @"upwaage.gnt", SearchOption.TopDirectoryOnly), wkcPath + @"\waage"))
                                            {
                                                logger.Info(@"Dateien nach C:\kasseoff\waage kopieren erfolgreich");
                                                // In order: dserror.err goes to C:\Kasseoff,
                                                // param???.ini files go into its wkcsetup folder,
                                                // and everything in C:\wkckasse is copied into
                                                // C:\Kasseoff. Then the *.lim, *.bew and *.#* files
                                                // there are deleted. This is where the files copied
                                                // into C:\wkckasse at the start reach C:\Kasseoff.
                                                if (copyFiles(Directory.GetFiles(kassenverzeichnis, @"dserror.err", SearchOption.TopDirectoryOnly), wkcPath) && copyFiles(Directory.GetFiles(kassenverzeichnis, @"param???.ini", SearchOption.TopDirectoryOnly), wkcPath + @"\wkcsetup") && copyFiles(Directory.GetFiles(wkPath, "*.*", SearchOption.TopDirectoryOnly), wkcPath) && deleteFiles(Directory.GetFiles(wkcPath, @"*.lim", SearchOption.TopDirectoryOnly)) && deleteFiles(Directory.GetFiles(wkcPath, @"*.bew", SearchOption.TopDirectoryOnly)) && deleteFiles(Directory.GetFiles(wkcPath, @"*.#*", SearchOption.TopDirectoryOnly)))
                                                {
                                                    // These single-file deletions have no try block, so
                                                    // a failure here throws out of the method instead of
                                                    // returning false.
                                                    if (File.Exists(wkcPath + @"\param.ini"))
                                                    {
                                                        File.Delete(wkcPath + @"\param.ini");
                                                    }
                                                    if (File.Exists(wkcPath + @"\psql\kalocksql.mkd"))
                                                    {
                                                        File.Delete(wkcPath + @"\psql\kalocksql.mkd");
                                                    }
                                                    if (File.Exists(wkcPath + @"\psql\kazisql.MKD"))
                                                    {
                                                        File.Delete(wkcPath + @"\psql\kazisql.MKD");
                                                    }
                                                    if (File.Exists(wkcPath + @"\psql\bondisplay.MKD"))
                                                    {
                                                        File.Delete(wkcPath + @"\psql\bondisplay.MKD");
                                                    }
                                                    if (File.Exists(wkcPath + @"\kakr0010.#00"))
                                                    {
                                                        File.Delete(wkcPath + @"\kakr0010.#00");
                                                    }
                                                    // The RKSV_Tools files are removed from C:\wkckasse
                                                    // only; the copy made into C:\Kasseoff in the step
                                                    // above stays.
                                                    if (File.Exists(wkPath + @"\RKSV_Tools.exe"))
                                                    {
                                                        File.Delete(wkPath + @"\RKSV_Tools.exe");
                                                    }
                                                    if (File.Exists(wkPath + @"\RKSV_Tools.exe.config"))
                                                    {
                                                        File.Delete(wkPath + @"\RKSV_Tools.exe.config");
                                                    }
                                                    logger.Info(@"WKCSetup erfolgreich");
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            logger.Error(@"WKCSetup abgebrochen");
            return false;
        }

        /// <summary>
        /// Public counterpart of deleteEndAllFile: deletes endall.bew only if it exists, and logs
        /// instead of throwing on failure.
        /// </summary>
        public static void DeleteEndAll(string kassenverzeichnis)
        {
            try
            {
                if (File.Exists(kassenverzeichnis + @"\endall.bew"))
                {
                    File.Delete(kassenverzeichnis + @"\endall.bew");
                }
            }
            catch
            {
                logger.Error(kassenverzeichnis + @"\endall.bew konnte nicht gelöscht werden");
            }
        }

        /// <summary>
        /// Searches every subfolder of the till directory and deletes all *.bew files,
        /// kalocksql.mkd, kazw*.mkd and the DLLs matching the version pattern below. Returns false
        /// at the first file that cannot be removed. Files deleted before that failure stay
        /// deleted, so a false result may still have removed endall.bew. writeLog controls only
        /// whether that failure is logged.
        /// </summary>
        private static Boolean delbew(string kassenverzeichnis, Boolean writeLog)
        {
            if (!deleteFiles(Directory.GetFiles(kassenverzeichnis, "*.bew", SearchOption.AllDirectories), writeLog))
            {
                return false;
            }
            if (!deleteFiles(Directory.GetFiles(kassenverzeichnis, @"kalocksql.mkd", SearchOption.AllDirectories), writeLog))
            {
                return false;
            }
            if (!deleteFiles(Directory.GetFiles(kassenverzeichnis, @"kazw*.mkd", SearchOption.AllDirectories), writeLog))
            {
                return false;
            }
            if (!deleteFiles(Directory.GetFiles(kassenverzeichnis, @"Infragistics*10.3*.dll", SearchOption.AllDirectories), writeLog))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves each file by copying it with overwrite and then deleting the source; if the delete
        /// fails, the file exists in both places. Stops and returns false at the first failure; an
        /// empty array returns true.
        /// </summary>
        private static Boolean moveFiles(string[] filePaths, string destadr)
        {
            foreach (var item in filePaths)
            {
                try
                {
                    System.IO.File.Copy(item, destadr + @"\" + System.IO.Path.GetFileName(item), true);
                    System.IO.File.Delete(item);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, String.Format("{0} kann nicht nach {1} verschoben werden", item, destadr));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The logging variant, used by ClientWKCSetup.
        /// </summary>
        private static Boolean deleteFiles(string[] filePaths)
        {
            return deleteFiles(filePaths, true);
        }

        /// <summary>
        /// Deletes files in order and returns false at the first one that throws, leaving later
        /// files untouched. File.Delete does not throw for an already missing path, so a file that
        /// vanishes between listing and deletion still counts as success.
        /// </summary>
        private static Boolean deleteFiles(string[] filePaths, Boolean writeLog)
        {
            foreach (var item in filePaths)
            {
                try
                {
                    System.IO.File.Delete(item);
                }
                catch
                {
                    if(writeLog)
                    {
                        logger.Error(String.Format("{0} kann nicht gelöscht werden", item));
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies each file into destadr under its own name, overwriting existing files; destadr
        /// must already exist. The first failure is logged with its exception and returns false. An
        /// empty list returns true, which lets optional files that match nothing pass the setup
        /// chain.
        /// </summary>
        private static Boolean copyFiles(string[] filePaths, string destadr)
        {
            foreach (var item in filePaths)
            {
                try
                {
                    System.IO.File.Copy(item, destadr + @"\" + System.IO.Path.GetFileName(item), true);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, String.Format("{0} kann nicht nach {1} kopiert werden", item, destadr));
                    return false;
                }
            }
            return true;
        }
    }
}
