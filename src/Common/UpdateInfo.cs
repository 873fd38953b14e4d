using System;

namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Update, das das Portal einer Kassenzeile anbietet
    /// </summary>
    public class UpdateInfo
    {
        public int VersionId { get; set; }
        public DateTime Updatezeitpunkt { get; set; }
    }
}
