/*
 * Plain filter values for one report with no logic; it carries two separate CreateTime ranges
 * beside many id and code strings.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010201_SE
    {
        public string Barcode { get; set; }

        public DateTime? beginCreateTime { get; set; }

        /// <summary>
        /// Second range, paired with endCreateTime2; its bounds are set independently of
        /// beginCreateTime and endCreateTime.
        /// </summary>
        public DateTime? beginCreateTime2 { get; set; }

        public string CompleteProcedureIDS { get; set; }

        public DateTime? endCreateTime { get; set; }

        public DateTime? endCreateTime2 { get; set; }

        public string gmouldstatus { get; set; }

        public string goodscode { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string groutinglinecode { get; set; }

        public string groutingmouldcode { get; set; }

        public string groutingUserCode { get; set; }

        /// <summary>
        /// MissingProcedureIDS and CompleteProcedureIDS are separate strings, so both can be set on
        /// one instance.
        /// </summary>
        public string MissingProcedureIDS { get; set; }

        public string OrganizationIDS { get; set; }

        public string ProcedureIDS { get; set; }
    }
}
