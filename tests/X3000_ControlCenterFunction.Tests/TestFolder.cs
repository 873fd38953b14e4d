using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace X3000_ControlCenterFunction.Tests
{
    /// <summary>
    /// Tests, die das aktuelle Verzeichnis wechseln (C:\-Pfade, Hilfsprogramme), laufen nicht parallel.
    /// </summary>
    [CollectionDefinition("Arbeitsverzeichnis")]
    public class ArbeitsverzeichnisCollection { }

    /// <summary>
    /// Temporärer Ordner eines Tests, der beim Dispose samt Inhalt gelöscht wird
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "x3000test" + Guid.NewGuid().ToString("N"));

        public TestFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string relativePath, string content = "x")
        {
            string path = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Führt die Aktion mit diesem Ordner als aktuellem Verzeichnis aus
        /// </summary>
        public T InFolder<T>(Func<T> action)
        {
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path);
            try
            {
                return action();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        public static void Run(string fileName, string arguments)
        {
            using (var proc = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                proc.WaitForExit();
            }
        }

        public void Dispose()
        {
            Run("rm", "-rf " + Path);
        }
    }
}
