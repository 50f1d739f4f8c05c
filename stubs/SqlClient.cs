// Stand-in for System.Data.SqlClient (SQL Server), which can't be had on these machines. Each class
// holds a MySql.Data object and hands every call on to MariaDB; only the members MsDBOperator calls.
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();

        /// <summary>Data Source is the MariaDB server, Initial Catalog its database.</summary>
        public string ConnectionString
        {
            // Only the four keywords read here reach MySql.Data, and the string can't be read
            // back, whereas SqlConnection keeps it readable and honours its other keywords too.
            set
            {
                DbConnectionStringBuilder sql = new DbConnectionStringBuilder { ConnectionString = value };
                Inner.ConnectionString = new MySqlConnectionStringBuilder
                {
                    Server = (string)sql["Data Source"],
                    Database = (string)sql["Initial Catalog"],
                    UserID = (string)sql["User ID"],
                    Password = (string)sql["Password"]
                }.ConnectionString;
            }
        }

        public ConnectionState State => Inner.State;
        public void Open() => Inner.Open();
        public void Close() => Inner.Close();
        public SqlTransaction BeginTransaction() => new SqlTransaction(Inner.BeginTransaction());
    }

    public class SqlTransaction
    {
        internal readonly MySqlTransaction Inner;
        internal SqlTransaction(MySqlTransaction inner) { Inner = inner; }
        public void Commit() => Inner.Commit();
        public void Rollback() => Inner.Rollback();
    }

    public class SqlCommand
    {
        internal readonly MySqlCommand Inner = new MySqlCommand();
        public SqlCommand() { Parameters = new SqlParameterCollection(Inner.Parameters); }
        /// <summary>
        /// These command properties are write-only here, whereas on SqlCommand they can also be
        /// read.
        /// </summary>
        public SqlConnection Connection { set => Inner.Connection = value.Inner; }
        public SqlTransaction Transaction { set => Inner.Transaction = value.Inner; }
        public CommandType CommandType { set => Inner.CommandType = value; }
        public string CommandText { set => Inner.CommandText = value; }
        public SqlParameterCollection Parameters { get; }
        public int ExecuteNonQuery() => Inner.ExecuteNonQuery();
    }

    public class SqlParameterCollection
    {
        private readonly MySqlParameterCollection inner;
        internal SqlParameterCollection(MySqlParameterCollection inner) { this.inner = inner; }
        public void Clear() => inner.Clear();
        public SqlParameter Add(SqlParameter value) { inner.Add(value.Inner); return value; }
    }

    public class SqlParameter
    {
        internal readonly MySqlParameter Inner;
        public SqlParameter() { Inner = new MySqlParameter(); }
        public SqlParameter(string parameterName, object value) { Inner = new MySqlParameter(parameterName, value); }
        public SqlParameter(string parameterName, SqlDbType dbType) { Inner = new MySqlParameter(parameterName, ToMySql(dbType)); }
        public SqlParameter(string parameterName, SqlDbType dbType, int size, string sourceColumn)
        {
            Inner = new MySqlParameter(parameterName, ToMySql(dbType), size, sourceColumn);
        }

        public string ParameterName { set => Inner.ParameterName = value; }
        public DbType DbType { set => Inner.DbType = value; }
        public int Size { set => Inner.Size = value; }
        public ParameterDirection Direction { set => Inner.Direction = value; }
        /// <summary>
        /// Value is read-only here, whereas SqlParameter also lets it be set.
        /// </summary>
        public object Value => Inner.Value;

        /// <summary>
        /// Only four SqlDbType values are mapped and any other throws ArgumentOutOfRangeException,
        /// whereas SqlParameter accepts every SqlDbType.
        /// </summary>
        private static MySqlDbType ToMySql(SqlDbType dbType) => dbType switch
        {
            SqlDbType.BigInt => MySqlDbType.Int64,
            SqlDbType.VarChar => MySqlDbType.VarChar,
            SqlDbType.Decimal => MySqlDbType.Decimal,
            SqlDbType.DateTime => MySqlDbType.DateTime,
            _ => throw new ArgumentOutOfRangeException(nameof(dbType))
        };
    }

    /// <summary>Fills a DataSet through MySql.Data; output parameters hold their values afterwards.</summary>
    public class SqlDataAdapter
    {
        private readonly MySqlDataAdapter inner = new MySqlDataAdapter();
        public SqlCommand SelectCommand { set => inner.SelectCommand = value.Inner; }
        public SqlCommand InsertCommand { set => inner.InsertCommand = value.Inner; }
        public SqlCommand UpdateCommand { set => inner.UpdateCommand = value.Inner; }
        public bool ContinueUpdateOnError { set => inner.ContinueUpdateOnError = value; }
        public int Fill(DataSet dataSet) => inner.Fill(dataSet);
        public int Update(DataTable dataTable) => inner.Update(dataTable);
    }
}
