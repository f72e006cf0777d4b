/*
 * Filter values for one report: two nullable time ranges, CreateTime and UpdateTime, several id
 * strings and one flag.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010401_SE
    {
        public string Barcode { get; set; }

        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string GMouldTypeIDS { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeCode { get; set; }

        public string GroutingLineIDS { get; set; }

        /// <summary>
        /// inscrapflag is a plain int, so a new instance holds 0 rather than null; it is the only
        /// non-nullable value here.
        /// </summary>
        public int inscrapflag { get; set; }

        public string ProcedureIDS { get; set; }

        public string ProductionLineIDS { get; set; }

        public DateTime? UpdateTimeEnd { get; set; }

        public DateTime? UpdateTimeStart { get; set; }

        public string UserIDS { get; set; }
    }
}
