/*
 * Only holds filter values, with no behaviour; every member is a string or a nullable DateTime, so
 * each stays null until set.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040108_SE
    {
        public DateTime? GDateBegin { get; set; }

        public DateTime? GDateEnd { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public string GroutingLineCode { get; set; }

        public string GroutingUserCode { get; set; }
    }
}
