/*
 * Filter values for one report with no logic, holding three nullable time ranges, CheckTime,
 * CreateTime and HandOverTime, and a set of defect, goods and procedure strings.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030106_SE
    {
        public string CheckProcedureIDS { get; set; }

        public DateTime? CheckTimeEnd { get; set; }

        public DateTime? CheckTimeStart { get; set; }

        public string CheckUserCode { get; set; }

        /// <summary>
        /// CheckUserCodeS2D, DefectCodeS2D and GoodsCodeS2D are separate strings beside
        /// CheckUserCode, DefectCode and GoodsCode, so each pair can be set independently.
        /// </summary>
        public string CheckUserCodeS2D { get; set; }

        public string CompleteProcedureIDS { get; set; }

        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string DefectCode { get; set; }

        public string DefectCodeS2D { get; set; }

        public string DefectName { get; set; }

        public string DefectProcedureIDS { get; set; }

        public string DefectTypeIDS { get; set; }

        public string DefectUserCode { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsCodeS2D { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// HandOverProcedureID is the only numeric value here, a nullable int; everything else
        /// except the time bounds is a string.
        /// </summary>
        public int? HandOverProcedureID { get; set; }

        public DateTime? HandOverTimeEnd { get; set; }

        public DateTime? HandOverTimeStart { get; set; }

        public string KilnCode { get; set; }

        public string LineIDS { get; set; }
    }
}
