// Stand-in for Oracle.DataAccess.Client (ODP.NET), which can't be had on these machines. Each class
// holds a MySql.Data object and hands every call on to MariaDB; only the members OracleDBOperator
// calls. ODP.NET's ways that the operator relies on are kept: ConnectionString can't be set on an
// open connection, a command runs inside its connection's open transaction, and :name marks bind
// by name only when the command's BindByName is true (they become MariaDB's @name).
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Wraps MySql.Data objects behind ODP.NET's names. A command keeps its text to itself, and
    /// only Bind, run by ExecuteNonQuery and by the adapter's Fill and Update, writes the rewritten
    /// text and the connection's current transaction into it. BeginTransaction sets that
    /// transaction, and Commit, Rollback and Close clear it.
    /// </summary>
    public enum OracleDbType { Decimal, Varchar2, Date }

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
        private string commandText;

        public OracleCommand() { Parameters = new OracleParameterCollection(Inner.Parameters); }
        public OracleConnection Connection { set { connection = value; Inner.Connection = value.Inner; } }
        public CommandType CommandType { set => Inner.CommandType = value; }
        public string CommandText { set => commandText = value; }
        public bool BindByName { get; set; }
        public OracleParameterCollection Parameters { get; }
        public int ExecuteNonQuery() { return Bind().ExecuteNonQuery(); }

        /// <summary>
        /// Enlists the command in its connection's open transaction and turns each :name mark outside
        /// quoted text into @name. Parameters bound by position, as ODP.NET does unless BindByName, are refused.
        /// </summary>
        internal MySqlCommand Bind()
        {
            if (Inner.Parameters.Count > 0 && !BindByName)
            {
                throw new System.NotSupportedException("The stand-in binds parameters by name only: set BindByName.");
            }
            // Quoted text matches first and comes back unchanged, so in "name = ':a' and id = :id"
            // only :id becomes @id.
            Inner.CommandText = Regex.Replace(commandText, "'[^']*'|\"[^\"]*\"|:(\\w+)",
                mark => mark.Groups[1].Success ? "@" + mark.Groups[1].Value : mark.Value);
            Inner.Transaction = connection.Transaction?.Inner;
            return Inner;
        }
    }

    public class OracleParameterCollection
    {
        private readonly MySqlParameterCollection inner;
        internal OracleParameterCollection(MySqlParameterCollection inner) { this.inner = inner; }
        public void Clear() => inner.Clear();
        public OracleParameter Add(OracleParameter value) { inner.Add(value.Inner); return value; }
    }

    public class OracleParameter
    {
        internal readonly MySqlParameter Inner;
        public OracleParameter(string parameterName, object obj) { Inner = new MySqlParameter(parameterName, obj); }
        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
        {
            Inner = new MySqlParameter(parameterName, ToMySql(type)) { Direction = direction };
        }
        public OracleParameter(string parameterName, OracleDbType type, int size, string srcColumn)
        {
            Inner = new MySqlParameter(parameterName, ToMySql(type), size, srcColumn);
        }

        /// <summary>
        /// ODP.NET lets both Size and Value be read and set. Here Size can only be set and Value
        /// can only be read.
        /// </summary>
        public int Size { set => Inner.Size = value; }
        public object Value => Inner.Value;

        private static MySqlDbType ToMySql(OracleDbType type) =>
            type == OracleDbType.Varchar2 ? MySqlDbType.VarChar : type == OracleDbType.Date ? MySqlDbType.DateTime : MySqlDbType.Decimal;
    }

    public class OracleDataAdapter
    {
        private readonly MySqlDataAdapter inner = new MySqlDataAdapter();
        private OracleCommand selectCommand, insertCommand, updateCommand;
        public OracleCommand SelectCommand { set => selectCommand = value; }
        public OracleCommand InsertCommand { set => insertCommand = value; }
        public OracleCommand UpdateCommand { set => updateCommand = value; }
        public int Fill(DataSet dataSet) { inner.SelectCommand = selectCommand.Bind(); return inner.Fill(dataSet); }

        public int Update(DataTable dataTable)
        {
            inner.InsertCommand = insertCommand?.Bind();
            inner.UpdateCommand = updateCommand?.Bind();
            return inner.Update(dataTable);
        }
    }
}
