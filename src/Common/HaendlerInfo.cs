namespace X3000_ControlCenterCommon
{
    /// <summary>
    /// Daten des Händlers, die das Portal zu einem Kunden liefert
    /// </summary>
    public class HaendlerInfo
    {
        public string Name { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
    }
}
