namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Art eines benutzerdefinierten Programmeintrags
    /// </summary>
    public enum CustomApplicationType
    {
        File,
        Service
    }
}
