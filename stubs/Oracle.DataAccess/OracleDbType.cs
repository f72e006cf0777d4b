// Stand-in for ODP.NET's Oracle.DataAccess.Client.OracleDbType: the members this project binds.
namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        Char,
        Clob,
        Date,
        Decimal,
        Int32,
        Int64,
        NVarchar2,
        RefCursor,
        Varchar2
    }
}
