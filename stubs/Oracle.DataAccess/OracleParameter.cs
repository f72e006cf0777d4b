// Stand-in for ODP.NET's Oracle.DataAccess.Client.OracleParameter, with the constructors this
// project calls.
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public class OracleParameter : DbParameter
    {
        public OracleParameter(string parameterName, OracleDbType type, object value, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = type;
            Value = value;
            Direction = direction;
        }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
            : this(parameterName, type, null, direction)
        {
        }

        /// <summary>
        /// Binds as Varchar2 whatever the value's type, unlike ODP.NET, which infers the type from
        /// the value; DbType likewise stays String.
        /// </summary>
        public OracleParameter(string parameterName, object value)
            : this(parameterName, OracleDbType.Varchar2, value, ParameterDirection.Input)
        {
        }

        public OracleDbType OracleDbType { get; set; }

        public override DbType DbType { get; set; } = DbType.String;

        public override ParameterDirection Direction { get; set; }

        public override bool IsNullable { get; set; } = true;

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; } = string.Empty;

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }
}
