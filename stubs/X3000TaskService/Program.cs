// Stand-in for the helper program X3000TaskService.exe, which creates and deletes tasks of the
// Windows task scheduler for TaskSchedulerClient. It keeps each task's XML in a Tasks folder
// beside the program instead.
using System.IO;
using System.Xml;

namespace X3000TaskService
{
    public static class Program
    {
        /// <summary>
        /// create "name" -path=xml | delete "name"; ExitCode 0 bei Erfolg, 1 bei ungültigem XML,
        /// 2 wenn die XML-Datei oder der Task fehlt
        /// </summary>
        public static int Main(string[] args)
        {
            // "\Ordner\Task" wird zu Tasks/Ordner/Task.xml
            string taskFile = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "Tasks", args[1].TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar) + ".xml");
            switch (args[0])
            {
                case "create":
                    string xmlPath = args[2].Substring("-path=".Length);
                    if (!File.Exists(xmlPath))
                    {
                        return 2;
                    }
                    try
                    {
                        new XmlDocument().Load(xmlPath);
                    }
                    catch (XmlException)
                    {
                        return 1;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(taskFile));
                    File.Copy(xmlPath, taskFile, true);
                    return 0;
                case "delete":
                    if (!File.Exists(taskFile))
                    {
                        return 2;
                    }
                    File.Delete(taskFile);
                    return 0;
                default:
                    return 1;
            }
        }
    }
}
