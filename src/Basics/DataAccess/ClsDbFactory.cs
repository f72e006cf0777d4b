namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// Makes the connections and transactions that the logic layer runs its SQL on.
    /// </summary>
    public static class ClsDbFactory
    {
        public static IDBConnection CreateDBConnection(DataBaseType dbType, string connStr)
        {
            return new OracleDBConnection(connStr);
        }

        public static IDBTransaction CreateDBTransaction(DataBaseType dbType, string connStr)
        {
            return new OracleDBTransaction(connStr);
        }
    }
}
