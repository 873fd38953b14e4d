/*
 * Tests Zip.Unzip with an archive built by SharpZipLib's FastZip. A round trip must keep both the
 * subfolder path and the file content. A missing archive must raise an Exception whose message
 * names both the archive and the target folder.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace X3000_ControlCenterFunction.Tests
{
    public class ZipTests
    {
        [Fact]
        public void Unzip_EntpacktArchivMitInhalt()
        {
            using (var folder = new TestFolder())
            {
                folder.File(@"quelle/sub/daten.txt", "Inhalt");
                string zipFile = Path.Combine(folder.Path, "archiv.zip");
                // recurse is true, so the entry keeps the sub folder relative to quelle and
                // appears as sub/daten.txt under ziel.
                new FastZip().CreateZip(zipFile, Path.Combine(folder.Path, "quelle"), true, "");
                string dest = Path.Combine(folder.Path, "ziel");

                Zip.Unzip(zipFile, dest);

                Assert.Equal("Inhalt", File.ReadAllText(Path.Combine(dest, "sub", "daten.txt")));
            }
        }

        [Fact]
        public void Unzip_FehlendesArchiv_WirftMitArchivUndZiel()
        {
            using (var folder = new TestFolder())
            {
                string zipFile = Path.Combine(folder.Path, "fehlt.zip");
                string dest = Path.Combine(folder.Path, "ziel");

                // Assert.Throws<Exception> passes only for exactly Exception, not for a subclass
                // such as FileNotFoundException.
                var ex = Assert.Throws<Exception>(() => Zip.Unzip(zipFile, dest));

                Assert.Equal($"{zipFile} konnte nicht nach {dest} entpackt werden", ex.Message);
            }
        }
    }
}
