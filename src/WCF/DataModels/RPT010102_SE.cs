/*
 * Filter values for one report, all held as strings, including the two SemiTestDate bounds, which
 * unlike most date filters here are not DateTime.
 */
namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010102_SE
    {
        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string GroutingUserIDS { get; set; }

        public string Remarks { get; set; }

        public string SemiTestDateEnd { get; set; }

        public string SemiTestDateStart { get; set; }

        public string semiTestTypeID { get; set; }

        public string TestUserIDS { get; set; }
    }
}
