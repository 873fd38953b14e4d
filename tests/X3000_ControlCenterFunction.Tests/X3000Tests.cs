/*
 * Tests the X3000 helpers that act on a till installation: EndAll and DeleteEndAll on lock files
 * in a temporary tree, ClientWKCSetup and GetKassaVersion with the current directory switched to a
 * TestFolder, KillAllProcesses on renamed copies of sleep, and RegisterPsqlDLL without any DLLs.
 * The tests belong to the Arbeitsverzeichnis collection because InFolder changes the current
 * directory of the whole process. They use the Linux tools chattr, ln, rm and sleep, and setting
 * the immutable flag with chattr needs the matching privilege.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace X3000_ControlCenterFunction.Tests
{
    [Collection("Arbeitsverzeichnis")]
    public class X3000Tests
    {
        /// <summary>
        /// Relative paths of the files EndAll must remove; most lie in subfolders, so the test also
        /// covers files below the top level.
        /// </summary>
        private static readonly string[] Sperrdateien = { "endall.bew", @"modul/a.bew", @"psql/kalocksql.mkd", @"psql/kazw01.mkd", @"bin/Infragistics4.Win.v10.3.dll" };

        [Fact]
        public async Task EndAll_LoeschtSperrdateienImGanzenBaum()
        {
            using (var folder = new TestFolder())
            {
                foreach (var file in Sperrdateien) folder.File(file);
                // kasse.mkd sits beside two listed .mkd files but must survive, so EndAll may not
                // clear every .mkd in psql.
                folder.File(@"psql/kasse.mkd");

                Assert.True(await X3000.EndAll(folder.Path, 5000));

                foreach (var file in Sperrdateien) Assert.False(File.Exists(Path.Combine(folder.Path, file)));
                Assert.True(File.Exists(Path.Combine(folder.Path, @"psql/kasse.mkd")));
            }
        }

        [Fact]
        public async Task EndAll_GesperrteDatei_FalseNachWartezeitOderTrueNachFreigabe()
        {
            using (var folder = new TestFolder())
            {
                string locked = folder.File(@"psql/kalocksql.mkd");
                // The immutable flag makes deleting the file fail even for its owner; finally
                // clears it again, otherwise rm -rf in Dispose could not remove the folder.
                TestFolder.Run("chattr", "+i " + locked);
                try
                {
                    var watch = Stopwatch.StartNew();
                    // While the file stays locked, EndAll must give up with false after no less
                    // than the 2000 ms limit, and must not leave endall.bew behind.
                    Assert.False(await X3000.EndAll(folder.Path, 2000));
                    Assert.True(watch.ElapsedMilliseconds >= 2000);
                    Assert.False(File.Exists(Path.Combine(folder.Path, "endall.bew")));

                    // Started without await: after 1.5 s endall.bew must exist while EndAll is
                    // still waiting, then clearing the flag lets it finish with true and delete
                    // the locked file.
                    var endAll = X3000.EndAll(folder.Path, 10000);
                    await Task.Delay(1500);
                    Assert.True(File.Exists(Path.Combine(folder.Path, "endall.bew")));
                    TestFolder.Run("chattr", "-i " + locked);
                    Assert.True(await endAll);
                    Assert.False(File.Exists(locked));
                }
                finally
                {
                    TestFolder.Run("chattr", "-i " + locked);
                }
            }
        }

        [Fact]
        public void DeleteEndAll_LoeschtEndallBew()
        {
            using (var folder = new TestFolder())
            {
                string endall = folder.File("endall.bew");

                X3000.DeleteEndAll(folder.Path);

                Assert.False(File.Exists(endall));
            }
        }

        [Fact]
        public void ClientWKCSetup_OhneWkcsetup_Wirft()
        {
            using (var folder = new TestFolder())
            {
                string kasse = Directory.CreateDirectory(Path.Combine(folder.Path, "kasse")).FullName;

                // Only kasse exists, with no wkcsetup, and ClientWKCSetup must throw
                // DirectoryNotFoundException; InFolder keeps any relative path inside the
                // temporary tree.
                Assert.Throws<DirectoryNotFoundException>(() => folder.InFolder(() => X3000.ClientWKCSetup(kasse)));
            }
        }

        [Fact]
        public void GetKassaVersion_AusKassenordnerOderWkcsetup_OhneKassaWirft()
        {
            string kassa = Path.GetFullPath("Kassa.exe");
            // The expected value is the assembly version of the Kassa stub, which that stub writes
            // to version.txt when started with "ver".
            string version = AssemblyName.GetAssemblyName(kassa).Version.ToString();
            // "" places Kassa.exe at the folder root and "wkcsetup" places it in that subfolder;
            // both placements must yield the version.
            foreach (string kassaOrdner in new[] { "", "wkcsetup" })
            {
                using (var folder = new TestFolder())
                {
                    File.Copy(kassa, folder.File(Path.Combine(kassaOrdner, "Kassa.exe")), true);
                    // Mono 6.8 liest C:\mfserver\version.txt beim Öffnen als C:/mfserver/version.txt,
                    // bei File.Exists und File.Delete aber als einen Dateinamen: der Link verbindet beide
                    Directory.CreateDirectory(Path.Combine(folder.Path, "C:/mfserver"));
                    TestFolder.Run("ln", "-s \"" + folder.Path + @"/C:\mfserver\version.txt"" " + folder.Path + "/C:/mfserver/version.txt");

                    Assert.Equal(version, folder.InFolder(() => X3000.GetKassaVersion(folder.Path)));
                }
            }
            using (var folder = new TestFolder())
            {
                // The folder is empty, so no Kassa.exe can be started and exactly this message is
                // expected.
                var ex = Assert.Throws<Exception>(() => folder.InFolder(() => X3000.GetKassaVersion(folder.Path)));
                Assert.Equal("Kassaversion konnte nicht ermittelt werden, der Kassa-Process konnte nicht gestartet werden", ex.Message);
            }
        }

        [Fact]
        public void KillAllProcesses_BeendetKassenprogramme()
        {
            using (var folder = new TestFolder())
            {
                // The copies are named KASSA and TRANSFER; sleep 60 would keep them running, so
                // each must exit within 5 s after KillAllProcesses.
                var processes = new[] { "KASSA", "TRANSFER" }.Select(name =>
                {
                    string file = Path.Combine(folder.Path, name);
                    File.Copy("/bin/sleep", file);
                    return Process.Start(new ProcessStartInfo(file, "60") { UseShellExecute = false });
                }).ToList();

                X3000.KillAllProcesses();

                foreach (var process in processes) Assert.True(process.WaitForExit(5000));
            }
        }

        [Fact]
        public void RegisterPsqlDLL_OhneDlls_FalseUndKeinTempOrdner()
        {
            using (var folder = new TestFolder())
            {
                // Without DLLs the call must return false and leave no subfolder, such as a
                // temporary one, behind.
                Assert.False(X3000.RegisterPsqlDLL(folder.Path));

                Assert.Empty(Directory.GetDirectories(folder.Path));
            }
        }
    }
}
