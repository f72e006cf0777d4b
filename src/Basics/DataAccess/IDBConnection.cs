using System.Data;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// A connection that runs each statement on its own. It opens on first use.
    /// </summary>
    public interface IDBConnection
    {
        ConnectionState ConnState { get; }

        void Open();

        void Close();

        DataTable GetSqlResultToDt(string sql, IDataParameter[] ps);

        DataSet GetSqlResultToDs(string sql, IDataParameter[] ps);

        string GetSqlResultToStr(string sql, IDataParameter[] ps);

        DataSet ExecStoredProcedure(string procName, IDataParameter[] ps);
    }
}
