/*
 * Filter values for one report with no dates: GoodsID and UserID are nullable decimal, the rest
 * are strings, and all are null until set.
 */
namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030105_SE
    {
        public string GoodsCode { get; set; }

        public decimal? GoodsID { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string LineIDS { get; set; }

        public string ProcedureIDS { get; set; }

        public decimal? UserID { get; set; }
    }
}
