/*
 * Extracts a zip archive into a folder with SharpZipLib's FastZip, turning any extraction failure
 * into a plain exception.
 */
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;

namespace X3000_ControlCenterFunction
{
    public class Zip
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        public static void Unzip(string zipFileName, string destPath)
        {
            FastZip fz = new FastZip();

            try
            {
                fz.ExtractZip(zipFileName, destPath, "");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The original exception reaches only the log; callers see just this message.
                throw new Exception($"{zipFileName} konnte nicht nach {destPath} entpackt werden");
            }
        }
    }
}
