using System;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// Where the business database is. The setting PRD_CONNECTION_STRING names it; without it,
    /// the stand-in server on this machine is used.
    /// </summary>
    public static class DataManager
    {
        public static string ConnectionString
        {
            get
            {
                return Environment.GetEnvironmentVariable("PRD_CONNECTION_STRING")
                    ?? "Host=127.0.0.1;Port=5433;Database=prd;Username=postgres";
            }
        }
    }
}
