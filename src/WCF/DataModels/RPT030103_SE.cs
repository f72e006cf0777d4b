/*
 * Filter values for one report with no logic: four nullable time ranges, CreateTime, DTime, GTime
 * and OutTime, plus procedure, kiln and user values.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030103_SE
    {
        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        /// <summary>
        /// DisPUserCode and Specialrepairflag are plain bool, so both read false in a new instance.
        /// </summary>
        public bool DisPUserCode { get; set; }

        public DateTime? DTimeEnd { get; set; }

        public DateTime? DTimeStart { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string GroutingUserCode { get; set; }

        public DateTime? GTimeEnd { get; set; }

        public DateTime? GTimeStart { get; set; }

        public int? KilnID { get; set; }

        public DateTime? OutTimeEnd { get; set; }

        public DateTime? OutTimeStart { get; set; }

        public int? ProductionLineID { get; set; }

        /// <summary>
        /// RptProcedureID and RptSProcedureID each hold one nullable int, while RptTProcedureIDS is
        /// a string.
        /// </summary>
        public int? RptProcedureID { get; set; }

        public int? RptSProcedureID { get; set; }

        public string RptTProcedureIDS { get; set; }

        public bool Specialrepairflag { get; set; }

        public string UserIDS { get; set; }
    }
}
