using System.Collections;
using System.Data;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// A client's request: named values, and the grid data that a save sends.
    /// </summary>
    public class ClientRequestEntity
    {
        public Hashtable Properties { get; set; } = new Hashtable();

        public DataSet Data { get; set; }
    }
}
