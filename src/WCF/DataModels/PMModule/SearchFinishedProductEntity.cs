/*
 * Plain filter values with no logic. Its times come in start and end pairs, and its ids are
 * nullable long, so an unset value is null rather than zero.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class SearchFinishedProductEntity
    {
        public DateTime? FHTimeEnd { get; set; }

        public DateTime? FHTimeStart { get; set; }

        public string FHUserCode { get; set; }

        public string GoodsCode { get; set; }

        public long? GoodsID { get; set; }

        public string GoodsModel { get; set; }

        public string GoodsTypeCode { get; set; }

        public long? LogoID { get; set; }

        /// <summary>
        /// LogoIDS is a string kept beside the single LogoID, so both can be set on one instance.
        /// </summary>
        public string LogoIDS { get; set; }

        public long? OrderID { get; set; }

        public string OrderNo { get; set; }

        public DateTime? UndoTimeEnd { get; set; }

        public DateTime? UndoTimeStart { get; set; }
    }
}
