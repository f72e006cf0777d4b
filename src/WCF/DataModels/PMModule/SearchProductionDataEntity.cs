/*
 * Plain filter values with no logic: one nullable date range, three nullable ints and otherwise
 * strings, all null in a new instance.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class SearchProductionDataEntity
    {
        public string BarCode { get; set; }

        public DateTime? BeginDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// IsRework is a string, not a bool, so it has no default beyond null.
        /// </summary>
        public string IsRework { get; set; }

        public string KilnCarCode { get; set; }

        /// <summary>
        /// KilnCarPosition is a nullable int sitting beside the KilnCarCode string.
        /// </summary>
        public int? KilnCarPosition { get; set; }

        public string KilnCode { get; set; }

        public int? OrganizationID { get; set; }

        public string ProcedureIDS { get; set; }

        public int? ProductionLineID { get; set; }

        public string Remarks { get; set; }

        public string UserCode { get; set; }
    }
}
