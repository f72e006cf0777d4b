/*
 * Only holds filter values, with no behaviour; every member is a string or a nullable DateTime, so
 * each stays null until set, and either end of the startDateTime to endDateTime range may be set
 * alone.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT080102_SE
    {
        public string DefectFineIDS { get; set; }

        public string DefectIDS { get; set; }

        public string DeliverProcedureIDS { get; set; }

        public DateTime? endDateTime { get; set; }

        public string IntoProcedureIDS { get; set; }

        public string OutProcedureIDS { get; set; }

        public string ProcedureIDS { get; set; }

        public DateTime? startDateTime { get; set; }
    }
}
