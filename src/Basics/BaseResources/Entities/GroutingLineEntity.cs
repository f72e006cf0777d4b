/*
 * Holds line-related search values as plain properties with no logic of their own. The two
 * decimal? fields, MOULDTYPEID and Purview, stay null until set, where a plain decimal would start
 * at zero.
 */
namespace Brisalin.LANLEVO.PRD.Basics.BaseResources.Entities
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class GroutingLineEntity
    {
        public string BUILDINGNO { get; set; }

        public string FLOORNO { get; set; }

        public string GROUTINGLINECODE { get; set; }

        public string GROUTINGLINENAME { get; set; }

        public string GROUTINGLINENO { get; set; }

        public decimal? MOULDTYPEID { get; set; }

        public decimal? Purview { get; set; }

        public string REMARKS { get; set; }

        public string USERCODE { get; set; }
    }
}
