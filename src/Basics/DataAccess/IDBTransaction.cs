using System.Data;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// A connection whose statements run in one transaction until Commit or Rollback. It
    /// connects on first use.
    /// </summary>
    public interface IDBTransaction
    {
        ConnectionState ConnState { get; }

        bool IsCommandTimeout { set; }

        void Connect();

        void Disconnect();

        void Commit();

        void Rollback();

        DataSet ExecStoredProcedure(string procName, IDataParameter[] ps);

        int ExecuteNonQuery(string sql, IDataParameter[] ps);

        DataTable GetSqlResultToDt(string sql, IDataParameter[] ps);

        DataSet GetSqlResultToDs(string sql, IDataParameter[] ps);
    }
}
