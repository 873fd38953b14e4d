/*
 * Tests the Start and Stop extensions of CustomAppDetailsItem with real Unix programs. touch shows
 * that a file entry runs with its Args in WorkingDir. Renamed copies of sleep show that Stop ends
 * running processes matched by their file path, with or without an extension. An empty service
 * name must fail with ArgumentException on both calls. Every path here is absolute inside a
 * TestFolder, so these tests do not change the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using X3000_ControlCenterCommon;
using X3000_ControlCenterFunction.Extensions;
using Xunit;

namespace X3000_ControlCenterFunction.Tests
{
    public class CustomAppDetailsItemExtensionTests
    {
        [Fact]
        public async Task Start_Datei_LaeuftMitArgsImArbeitsordner()
        {
            using (var folder = new TestFolder())
            {
                // The file check below relies on Start returning after touch has run when
                // WaitForExit is set, and on the relative name resolving against WorkingDir.
                var item = new CustomAppDetailsItem { Type = CustomApplicationType.File, FileName = "/bin/touch", Args = "gestartet.txt", WorkingDir = folder.Path, WaitForExit = true };

                await item.Start();

                Assert.True(File.Exists(Path.Combine(folder.Path, "gestartet.txt")));
            }
        }

        [Fact]
        public async Task Stop_Datei_BeendetProzesseMitDemDateinamen()
        {
            using (var folder = new TestFolder())
            {
                string worker = Path.Combine(folder.Path, "Worker.exe");
                File.Copy("/bin/sleep", worker);
                // sleep 60 keeps each copy alive well past Stop, so an exit within the 5 second
                // wait below can only come from Stop.
                var process = Process.Start(new ProcessStartInfo(worker, "60") { UseShellExecute = false });

                string ohneEndung = Path.Combine(folder.Path, "Dienstprogramm");
                File.Copy("/bin/sleep", ohneEndung);
                var processOhneEndung = Process.Start(new ProcessStartInfo(ohneEndung, "60") { UseShellExecute = false });

                await new CustomAppDetailsItem { Type = CustomApplicationType.File, FileName = worker }.Stop();
                await new CustomAppDetailsItem { Type = CustomApplicationType.File, FileName = ohneEndung }.Stop();

                Assert.True(process.WaitForExit(5000));
                Assert.True(processOhneEndung.WaitForExit(5000));
            }
        }

        [Fact]
        public async Task Dienst_OhneNamen_WirftArgumentException()
        {
            // The name is empty rather than null.
            var item = new CustomAppDetailsItem { Type = CustomApplicationType.Service, ServiceName = "" };

            await Assert.ThrowsAsync<ArgumentException>(() => item.Start());
            await Assert.ThrowsAsync<ArgumentException>(() => item.Stop());
        }
    }
}
