// Stand-in for Oracle.DataAccess.Client (ODP.NET), which can't be had on these machines. Each class
// holds a MySql.Data object and hands every call on to MariaDB; only the members OracleDBOperator
// calls. ODP.NET's ways that the operator relies on are kept: ConnectionString can't be set on an
// open connection, and a command runs inside its connection's open transaction.
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();
        internal OracleTransaction Transaction;

        /// <summary>Data Source in easy-connect form host[:port]/service: MariaDB's server, port and database.</summary>
        public string ConnectionString
        {
            set
            {
                if (Inner.State != ConnectionState.Closed)
                {
                    throw new System.InvalidOperationException("ConnectionString can't be set while the connection is open.");
                }
                DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = value };
                string[] source = ((string)oracle["Data Source"]).Split('/');
                string[] host = source[0].Split(':');
                MySqlConnectionStringBuilder mySql = new MySqlConnectionStringBuilder
                {
                    Server = host[0],
                    Database = source[1],
                    UserID = (string)oracle["User Id"],
                    Password = (string)oracle["Password"]
                };
                if (host.Length > 1)
                {
                    mySql.Port = uint.Parse(host[1]);
                }
                Inner.ConnectionString = mySql.ConnectionString;
            }
        }

        public ConnectionState State => Inner.State;
        public void Open() => Inner.Open();
        public void Close() { Inner.Close(); Transaction = null; }
        public OracleTransaction BeginTransaction() => Transaction = new OracleTransaction(this, Inner.BeginTransaction());
    }

    public class OracleTransaction
    {
        private readonly OracleConnection connection;
        internal readonly MySqlTransaction Inner;
        internal OracleTransaction(OracleConnection connection, MySqlTransaction inner) { this.connection = connection; Inner = inner; }
        public void Commit() { Inner.Commit(); connection.Transaction = null; }
        public void Rollback() { Inner.Rollback(); connection.Transaction = null; }
    }

    public class OracleCommand
    {
        internal readonly MySqlCommand Inner = new MySqlCommand();
        private OracleConnection connection;

        public OracleConnection Connection { set { connection = value; Inner.Connection = value.Inner; } }
        public CommandType CommandType { set => Inner.CommandType = value; }
        public string CommandText { set => Inner.CommandText = value; }
        public int ExecuteNonQuery() { return Bind().ExecuteNonQuery(); }

        /// <summary>Enlists the command in its connection's open transaction, as ODP.NET does.</summary>
        internal MySqlCommand Bind()
        {
            Inner.Transaction = connection.Transaction?.Inner;
            return Inner;
        }
    }

    public class OracleDataAdapter
    {
        private readonly MySqlDataAdapter inner = new MySqlDataAdapter();
        private OracleCommand selectCommand;
        public OracleCommand SelectCommand { set => selectCommand = value; }
        public int Fill(DataSet dataSet) { inner.SelectCommand = selectCommand.Bind(); return inner.Fill(dataSet); }
    }
}
