/*
 * Runs TaskSchedulerClient and ServiceManager against the stub helper programs in the test output
 * folder. The task test checks that Create stores the given XML under Tasks, that one temporary
 * task*.xml file exists until the client is disposed, and that a failed delete puts the helper's
 * exit code into the exception message. The service test expects success for an existing assembly
 * and exit code 2 for a missing one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace X3000_ControlCenterFunction.Tests
{
    /// <summary>
    /// TaskSchedulerClient und ServiceManager rufen ihre Hilfsprogramme im aktuellen Verzeichnis auf,
    /// dem Ausgabeordner der Tests, in dem die Stubs liegen
    /// </summary>
    [Collection("Arbeitsverzeichnis")]
    public class HilfsprogrammTests
    {
        [Fact]
        public void TaskSchedulerClient_ErstelltLoeschtUndRaeumtAuf()
        {
            const string xml = "<Task><Actions><Exec><Command>Kassa.exe</Command></Exec></Actions></Task>";
            string taskFile = Path.GetFullPath("Tasks/X3000/Sicherung.xml");
            using (var client = new TaskSchedulerClient())
            {
                client.Create(@"\X3000\Sicherung", xml);
                Assert.Equal(xml, File.ReadAllText(taskFile));
                Assert.Single(Directory.GetFiles(".", "task*.xml"));

                client.Delete(@"\X3000\Sicherung");
                Assert.False(File.Exists(taskFile));

                var ex = Assert.Throws<Exception>(() => client.Delete(@"\X3000\Sicherung"));
                // The task file is already gone, so the stub exits with 2, which the message shows
                // as 0x2.
                Assert.Equal(@"Der Task \X3000\Sicherung konnte nicht gelöscht werden. ExitCode 0x2", ex.Message);
            }
            Assert.Empty(Directory.GetFiles(".", "task*.xml"));
        }

        [Fact]
        public async Task InstallServiceAsync_VorhandeneUndFehlendeAssembly()
        {
            await ServiceManager.InstallServiceAsync(Path.GetFullPath("X3000ServiceController.exe"));

            var ex = await Assert.ThrowsAsync<Exception>(() => ServiceManager.InstallServiceAsync(Path.GetFullPath("Fehlt.exe")));
            Assert.Equal("Dienst konnte nicht installiert werden. ExitCode 0x2", ex.Message);
        }
    }
}
