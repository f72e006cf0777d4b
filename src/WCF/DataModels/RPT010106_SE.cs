namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010106_SE
    {
        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public string GroutingLineCode { get; set; }

        public string Remarks { get; set; }
    }
}
