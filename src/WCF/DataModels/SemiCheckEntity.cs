/*
 * Only holds filter values, with no behaviour; every member is a string or a nullable DateTime, so
 * each stays null until set. The dates form six Start/End pairs, one per event from back-out to
 * semi-check, and nothing here requires a pair to be set together or in order.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class SemiCheckEntity
    {
        /// <summary>
        /// Held as text rather than bool, so null, an empty string and any other value stay
        /// distinct.
        /// </summary>
        public string BackOutFlag { get; set; }

        public DateTime? BackOutTimeEnd { get; set; }

        public DateTime? BackOutTimeStart { get; set; }

        public string BackOutUserCode { get; set; }

        public string BarCode { get; set; }

        public DateTime? CDateTimeEnd { get; set; }

        public DateTime? CDateTimeStart { get; set; }

        public string CProcedureIDS { get; set; }

        public string CUserCode { get; set; }

        public string DefectCode { get; set; }

        public string DefectPositionIDS { get; set; }

        public string DefectProcedureIDS { get; set; }

        public string DefectUser { get; set; }

        public DateTime? DeliveryDateTimeEnd { get; set; }

        public DateTime? DeliveryDateTimeStart { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public DateTime? GroutingDateTimeEnd { get; set; }

        public DateTime? GroutingDateTimeStart { get; set; }

        public string GroutingUserCode { get; set; }

        /// <summary>
        /// Re-semi-check has its own date pair, type and user code, kept apart from the semi-check
        /// members below.
        /// </summary>
        public DateTime? ReSemiCheckDateTimeEnd { get; set; }

        public DateTime? ReSemiCheckDateTimeStart { get; set; }

        public string ReSemiCheckType { get; set; }

        public string ReSemiCheckUserCode { get; set; }

        public string ReworkUserCode { get; set; }

        public string RProcedureIDS { get; set; }

        public DateTime? SemiCheckDateTimeEnd { get; set; }

        public DateTime? SemiCheckDateTimeStart { get; set; }

        public string SemiCheckType { get; set; }

        public string SemiCheckUserCode { get; set; }
    }
}
