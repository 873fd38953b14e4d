/*
 * Runs PelrivexPortalIF against the PortalStub process, with a fresh copy of portal.json for each
 * test, so changes written by one test never reach another. The nested Portal class starts the
 * stub, waits until it listens, and on Dispose stops it and deletes the copy; Zeile reads the copy
 * back so tests can check what the write calls stored. The collection keeps these tests serial,
 * which matters because every stub listens on the same PortalBaseUri prefix.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace X3000_ControlCenterFunction.Tests
{
    [Collection("Arbeitsverzeichnis")]
    public class PelrivexPortalIFTests
    {
        /// <summary>
        /// Startet den Portal-Stub auf einer Kopie der Beispieldaten unter PortalBaseUri
        /// </summary>
        private sealed class Portal : IDisposable
        {
            /// <summary>
            /// GetTempFileName already creates an empty file, so the copy in the constructor must
            /// pass overwrite true.
            /// </summary>
            private readonly string _dataFile = Path.GetTempFileName();
            private readonly Process _process;

            public Portal()
            {
                File.Copy("portal.json", _dataFile, true);
                // PortalBaseUri plus "/" becomes the HttpListener prefix, which must end with a
                // slash; the data file follows as the second argument.
                _process = Process.Start(new ProcessStartInfo(Path.GetFullPath("PortalStub.exe"), ConfigurationManager.AppSettings["PortalBaseUri"] + "/ " + _dataFile) { UseShellExecute = false, RedirectStandardOutput = true });
                // The stub prints its first line only after the listener has started, so reading
                // it blocks until requests can be served.
                _process.StandardOutput.ReadLine();
            }

            public JToken Zeile(int kunde, int zeile) => JObject.Parse(File.ReadAllText(_dataFile))["Kunden"][kunde]["Zeilen"][zeile];

            public void Dispose()
            {
                // Kill is only attempted while the stub still runs; WaitForExit makes sure the
                // listener is gone before the next test starts its own stub on the same prefix.
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit();
                }
                File.Delete(_dataFile);
            }
        }

        [Fact]
        public async Task Lizenz_KundenZeilennummerUndLizenznummer()
        {
            using (new Portal())
            {
                var portal = new PelrivexPortalIF();

                Assert.Equal(HttpStatusCode.OK, await portal.GetKundenNr_ZeilenNr("Gasthof Post & Bar: Terrasse"));
                // The stub answers this lookup with a two-element array of customer and line
                // number, here 1001 and 2.
                Assert.Equal(new[] { 1001, 2 }, new[] { portal.KundenNummer, portal.ZeilenNummer });
                Assert.Equal(HttpStatusCode.OK, await portal.GetLizenznummer(1001, 2));
                Assert.Equal("L-1001-02", portal.Lizenznummer);
            }
        }

        [Fact]
        public async Task Versionen_AlleFreigegebeneUndEine()
        {
            using (new Portal())
            {
                var portal = new PelrivexPortalIF();

                Assert.Equal(HttpStatusCode.OK, await portal.GetAllVersions());
                // GetAllVersions fills Versions with every version, GetVersions(1001, 1) only with
                // the ids listed for that line (1 and 2), and GetVersionString(3) returns a single
                // version string.
                Assert.Equal(new[] { "4.1.0", "4.2.0", "4.3.0" }, portal.Versions.Values);
                Assert.Equal(HttpStatusCode.OK, await portal.GetVersions(1001, 1));
                Assert.Equal(new[] { 1, 2 }, portal.Versions.Keys);
                Assert.Equal(HttpStatusCode.OK, await portal.GetVersionString(3));
                Assert.Equal("4.3.0", portal.Version);
            }
        }

        [Fact]
        public async Task Update_InfoAbschlussDannKeinUpdateMehr()
        {
            using (var stub = new Portal())
            {
                var portal = new PelrivexPortalIF();

                Assert.Equal(HttpStatusCode.OK, await portal.GetUpdateInfo(1001, 1));
                Assert.Equal(2, portal.UpdateInformation.VersionId);
                Assert.Equal(new DateTime(2026, 12, 20, 2, 0, 0), portal.UpdateInformation.Updatezeitpunkt);
                // "4.2.0" is the version of the pending update with id 2, so the stub clears the
                // line's update and the next GetUpdateInfo gets NotFound.
                Assert.Equal(HttpStatusCode.OK, await portal.SetUpdateComplete(1001, 1, "4.2.0"));
                Assert.Equal("4.2.0", (string)stub.Zeile(0, 0)["InstallierteVersion"]);
                Assert.Equal(HttpStatusCode.NotFound, await portal.GetUpdateInfo(1001, 1));
                // After the NotFound, UpdateInformation still holds the earlier update, so a
                // failed call leaves the previous value in place.
                Assert.Equal(2, portal.UpdateInformation.VersionId);
            }
        }

        [Fact]
        public async Task Tageswechselzeit_SetzenLoeschenUndUngueltig()
        {
            using (var stub = new Portal())
            {
                var portal = new PelrivexPortalIF();

                // 2330 is read as hours and minutes and stored by the stub as "23:30"; 2460 has
                // minute 60 and must throw in the client instead of returning a status.
                Assert.Equal(HttpStatusCode.OK, await portal.SetTageswechselzeit(1001, 1, 2330));
                Assert.Equal("23:30", (string)stub.Zeile(0, 0)["Tageswechselzeit"]);
                Assert.Equal(HttpStatusCode.OK, await portal.DeleteTageswechselzeit(1001, 1));
                Assert.Null((string)stub.Zeile(0, 0)["Tageswechselzeit"]);
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => portal.SetTageswechselzeit(1001, 1, 2460));
            }
        }

        [Fact]
        public async Task Haendler_DatenDesKunden()
        {
            using (new Portal())
            {
                var portal = new PelrivexPortalIF();

                Assert.Equal(HttpStatusCode.OK, await portal.GetHaendlerInfo(1002));
                Assert.Equal("POS Service Maier", portal.HaendlerInformation.Name);
                Assert.Equal("+43 662 98765", portal.HaendlerInformation.Telefon);
                Assert.Equal("office@pos-maier.example", portal.HaendlerInformation.Email);
            }
        }

        [Fact]
        public async Task Fehler_UnbekannteLizenzUndGestopptesPortal()
        {
            // No using block here: the stub is disposed in finally, so the last two assertions run
            // against a portal that has stopped.
            var stub = new Portal();
            var portal = new PelrivexPortalIF();
            try
            {
                Assert.True(portal.IsAlive);
                Assert.Equal(HttpStatusCode.OK, await portal.GetKundenNr_ZeilenNr("Cafe Central"));
                Assert.Equal(HttpStatusCode.NotFound, await portal.GetKundenNr_ZeilenNr("Unbekannt"));
                // After the failed lookup for "Unbekannt", the numbers of "Cafe Central" (1002, 1)
                // remain, so a NotFound does not reset them.
                Assert.Equal(new[] { 1002, 1 }, new[] { portal.KundenNummer, portal.ZeilenNummer });
            }
            finally
            {
                stub.Dispose();
            }

            Assert.False(portal.IsAlive);
            // With nothing listening, GetAllVersions must report BadRequest rather than throw.
            Assert.Equal(HttpStatusCode.BadRequest, await portal.GetAllVersions());
        }
    }
}
