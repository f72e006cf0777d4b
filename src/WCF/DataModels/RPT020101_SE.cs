namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT020101_SE
    {
        public string Barcode { get; set; }
    }
}
