/*
 * Settings of one user-defined program entry, a file or a service according to Type; the Start and
 * Stop extension tests fill either the file fields or ServiceName.
 */
namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Benutzerdefinierter Programmeintrag: eine Datei oder ein Dienst
    /// </summary>
    public class CustomAppDetailsItem
    {
        public CustomApplicationType Type { get; set; }
        public string FileName { get; set; }
        public string Args { get; set; }
        public string WorkingDir { get; set; }
        public bool RunAsAdmin { get; set; }
        public bool WaitForExit { get; set; }
        public string ServiceName { get; set; }
    }
}
