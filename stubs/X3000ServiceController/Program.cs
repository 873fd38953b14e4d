// Stand-in for the helper program X3000ServiceController.exe, which installs, starts and stops
// Windows services for ServiceManager. Installing only checks that the service assembly is there.
using System;
using System.IO;
using System.ServiceProcess;

namespace X3000ServiceController
{
    public static class Program
    {
        /// <summary>
        /// install "assembly" | start "name" | stop "name"; ExitCode 0 bei Erfolg, 1 wenn der
        /// Dienst nicht gestartet oder gestoppt werden kann, 2 wenn die Assembly fehlt
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                switch (args[0])
                {
                    case "install":
                        return File.Exists(args[1]) ? 0 : 2;
                    case "start":
                        new ServiceController(args[1]).Start();
                        return 0;
                    case "stop":
                        new ServiceController(args[1]).Stop();
                        return 0;
                    default:
                        return 1;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
