// Stand-in for System.Data.OleDb on the Jet engine (Access), which can't be had on these machines.
// It hands every call on to a SQLite file through Microsoft.Data.Sqlite, deriving from its classes;
// only the members AccessDBOperator calls.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { VarChar, Decimal, Date }

    public class OleDbConnection : SqliteConnection
    {
        /// <summary>Data Source is the SQLite file, a backslash in it a path separator; Provider, User ID and Database Password mean nothing to SQLite.</summary>
        public OleDbConnection(string connectionString)
            : base(new SqliteConnectionStringBuilder
            {
                DataSource = ((string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"]).Replace('\\', IO.Path.DirectorySeparatorChar)
            }.ConnectionString)
        {
        }

        public new OleDbCommand CreateCommand() => new OleDbCommand { Connection = this };
    }

    public class OleDbCommand : SqliteCommand
    {
    }

    public class OleDbParameter : SqliteParameter
    {
        public OleDbParameter(string name, OleDbType type, int size, string sourceColumn)
            : base(name, type == OleDbType.Decimal ? SqliteType.Real : SqliteType.Text, size, sourceColumn)
        {
        }
    }

    /// <summary>Fill and Update come from DbDataAdapter, running the SQLite commands it is handed.</summary>
    public class OleDbDataAdapter : DbDataAdapter
    {
    }
}
