// Stand-in for the till program Kassa.exe. Given "ver", it writes its own assembly version as the
// first line of C:\mfserver\version.txt, as X3000.GetKassaVersion expects.
using System.IO;
using System.Reflection;

namespace Kassa
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "ver")
            {
                Directory.CreateDirectory(@"C:\mfserver");
                File.WriteAllText(@"C:\mfserver\version.txt", Assembly.GetExecutingAssembly().GetName().Version + "\r\n");
            }
        }
    }
}
