/*
 * Only holds filter values, with no behaviour: the string and nullable members stay null until
 * set, while Specialrepairflag, a plain bool, starts false and cannot be left unset.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040107_SE
    {
        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public DateTime? GTimeEnd { get; set; }

        public DateTime? GTimeStart { get; set; }

        public string ProcedureIDS { get; set; }

        public int? ProductionLineID { get; set; }

        public bool Specialrepairflag { get; set; }
    }
}
