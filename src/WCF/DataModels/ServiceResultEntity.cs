using System.Data;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// What a service call returns: its status and its data.
    /// </summary>
    public class ServiceResultEntity
    {
        public ServiceResultStatus Status { get; set; }

        public DataSet Data { get; set; }
    }
}
