/*
 * Starts or stops one configured custom application, which is either a file launched as a process
 * or a service handled through ServiceManager. Both methods switch on item.Type and do nothing for
 * any other type. Stop keeps no handle from Start; it finds processes again by the file's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using X3000_ControlCenterCommon;
using System.Diagnostics;

namespace X3000_ControlCenterFunction.Extensions
{
    public static class CustomAppDetailsItemExtension
    {
        public async static Task Start(this CustomAppDetailsItem item)
        {
            switch(item.Type)
            {
                case CustomApplicationType.File:
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = item.FileName;
                    startInfo.Arguments = item.Args;
                    startInfo.WorkingDirectory = item.WorkingDir;
                    if(item.RunAsAdmin)
                    {
                        startInfo.Verb = "runas";
                    }
                    Process process = Process.Start(startInfo);
                    // With WaitForExit set, the calling thread is blocked and the returned task
                    // does not finish until the launched process exits.
                    if(item.WaitForExit)
                    {
                        process.WaitForExit();
                    }
                    process?.Dispose();
                    break;
                case CustomApplicationType.Service:
                    // Stop passes the same 60 to StopServiceAsync.
                    await ServiceManager.StartServiceAsync(item.ServiceName, 60);
                    break;
                default:
                    break;
            }
        }

        public async static Task Stop(this CustomAppDetailsItem item)
        {
            switch (item.Type)
            {
                case CustomApplicationType.File:
                    // FileInfo.Name strips the directory part, so "C:\Tools\app.exe" gives
                    // "app.exe", and then "app" once the extension is removed below.
                    FileInfo fileInfo = new FileInfo(item.FileName);
                    string name = fileInfo.Name;
                    // Process names carry no extension, so the part after the last dot is dropped;
                    // a file name without a dot is taken as it is.
                    // Every running process with that name is killed, not only the one this entry
                    // started.
                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).ToList().ForEach(p => p.Kill());
                    break;
                case CustomApplicationType.Service:
                    await ServiceManager.StopServiceAsync(item.ServiceName, 60);
                    break;
                default:
                    break;
            }
        }
    }
}
