/*
 * Wraps one MySQL connection and one reusable command to run SQL text, stored procedures and
 * row-by-row inserts or updates taken from a DataTable. Every operation first calls InitData,
 * which builds the connection string, connection and command only on the first call, from the
 * credential properties. Those properties must therefore be set before first use, and later
 * changes to them have no effect on this instance. Each operation opens the shared connection if
 * it is closed. Afterwards it closes the connection, unless BeginTranscation has left a
 * transaction in m_MySqlTransaction; in that case the connection stays open until Commit or
 * Rollback. Because the command and its parameter collection are shared, calls on one instance
 * must not overlap.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using MySql.Data.MySqlClient;
namespace RenveRix.DB
{
    public class MySqlDBOperator : IDBOperator
    {
        /// <summary>
        /// Thrown by CreateConnetionString when server, database, user or password equals the empty
        /// string.
        /// </summary>
        private const string PERMISSIONERRORTEXT = "用户权限缺少！";
        /// <summary>
        /// Thrown by Commit and Rollback when no transaction has been begun.
        /// </summary>
        private const string COMMITERRORTEXT = "请先运行一个数据库事务，才可以进行事务提交操作！";
        private const string ROLLBACKERRORTEXT = "请先运行一个数据库事务，才可以进行事务回滚操作！";
        /// <summary>
        /// Stays null until the first InitData call; once it is non-null, InitData skips rebuilding
        /// the connection and command.
        /// </summary>
        private string m_DBConnString;
        private MySqlConnection m_MySqlConnection;
        /// <summary>
        /// Reused by every operation; each call overwrites CommandType and CommandText, and the
        /// procedure and batch paths clear its parameters when they finish.
        /// </summary>
        private MySqlCommand m_MySqlCommand;
        /// <summary>
        /// Non-null only between BeginTranscation and Commit or Rollback; every finally block
        /// checks it to decide whether to close the connection.
        /// </summary>
        private MySqlTransaction m_MySqlTransaction;
        #region "需要用户指定的信息"
        private string m_ServerName;
        private string m_DBName;
        private string m_UserID;
        private string m_Password;
        /// <summary>
        /// Seconds substituted into Connect Timeout; the constructor defaults it to 30.
        /// </summary>
        private int m_Timeout;
        /// <summary>
        /// Substituted into CharSet; the constructor defaults it to utf8.
        /// </summary>
        private string m_CharSet;
        #endregion
        /// <summary>
        /// Only the timeout and character set get defaults; server, database, user and password
        /// stay null until they are assigned.
        /// </summary>
        public MySqlDBOperator()
        {
            this.m_Timeout = 30;
            this.m_CharSet = "utf8";
        }
        #region "属性"
        /// <summary>
        /// These setters only store the values; they are read once, by the first InitData call.
        /// </summary>
        public string ServerName
        {
            get
            {
                return this.m_ServerName;
            }
            set
            {
                this.m_ServerName = value;
            }
        }
        public string DBName
        {
            get
            {
                return this.m_DBName;
            }
            set
            {
                this.m_DBName = value;
            }
        }
        public string UserID
        {
            get
            {
                return this.m_UserID;
            }
            set
            {
                this.m_UserID = value;
            }
        }
        public string Password
        {
            get
            {
                return this.m_Password;
            }
            set
            {
                this.m_Password = value;
            }
        }
        public int Timeout
        {
            get
            {
                return this.m_Timeout;
            }
            set
            {
                this.m_Timeout = value;
            }
        }
        public string CharSet
        {
            get
            {
                return this.m_CharSet;
            }
            set
            {
                this.m_CharSet = value;
            }
        }
        #endregion
        /// <summary>
        /// Opens the connection and attaches a new transaction to the shared command. Every later
        /// Exec, Query, procedure or batch call therefore runs inside it and leaves the connection
        /// open.
        /// </summary>
        public void BeginTranscation()
        {
            this.InitData();
            if (this.m_MySqlConnection.State == ConnectionState.Closed)
            {
                this.m_MySqlConnection.Open();
            }
            this.m_MySqlTransaction = this.m_MySqlConnection.BeginTransaction();
            this.m_MySqlCommand.Transaction = this.m_MySqlTransaction;
        }
        /// <summary>
        /// Commits, closes the connection and returns the instance to closing after each call;
        /// throws if BeginTranscation was not called first.
        /// </summary>
        public void Commit()
        {
            this.InitData();
            if (this.m_MySqlTransaction == null)
            {
                throw new Exception(COMMITERRORTEXT);
            }
            this.m_MySqlTransaction.Commit();
            this.m_MySqlConnection.Close();
            // Both references are cleared: the finally blocks test the field, and the command must
            // not keep pointing at a finished transaction.
            this.m_MySqlTransaction = null;
            this.m_MySqlCommand.Transaction = null;
        }
        /// <summary>
        /// Mirrors Commit, but rolls back every statement run since BeginTranscation.
        /// </summary>
        public void Rollback()
        {
            this.InitData();
            if (this.m_MySqlTransaction == null)
            {
                throw new Exception(ROLLBACKERRORTEXT);
            }
            this.m_MySqlTransaction.Rollback();
            this.m_MySqlConnection.Close();
            this.m_MySqlTransaction = null;
            this.m_MySqlCommand.Transaction = null;
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <returns></returns>
        public ProcedureReturnValue ExecProcedure(string strProcName, NameValueCollection paramNameValue)
        {
            // The procedure must declare OUT parameters named on_Ret and ov_Message. They are
            // appended after the input parameters, and their values are read back after Fill.
            MySqlParameter returnValue = new MySqlParameter("@on_Ret", MySqlDbType.Int64);
            returnValue.Direction = ParameterDirection.Output;
            MySqlParameter messageValue = new MySqlParameter("@ov_Message", MySqlDbType.VarChar, 200);
            messageValue.Direction = ParameterDirection.Output;
            DataSet ds = this.QueryProcedure(strProcName, paramNameValue, returnValue, messageValue);
            // Both outputs are turned into text; for example, a returned code of 0 arrives as "0".
            return new ProcedureReturnValue(returnValue.Value.ToString(), messageValue.Value.ToString(), ds);
        }
        /// <summary>
        /// 执行T-SQL语句
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns>受影响的行数</returns>
        public int Exec(string cmdText)
        {
            try
            {
                // Any provider error is rethrown as a plain Exception that carries only the
                // message, so callers cannot catch MySqlException from these methods.
                this.InitData();
                if (this.m_MySqlConnection.State == ConnectionState.Closed)
                {
                    this.m_MySqlConnection.Open();
                }
                this.m_MySqlCommand.CommandType = CommandType.Text;
                this.m_MySqlCommand.CommandText = cmdText;
                // Returns the number of rows affected. This value is kept even though the finally
                // block runs afterwards.
                return this.m_MySqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Inside a transaction the connection must stay open for later calls and for
                // Commit or Rollback.
                if (this.m_MySqlTransaction == null && this.m_MySqlConnection.State == ConnectionState.Open)
                {
                    this.m_MySqlConnection.Close();
                }
            }
        }
        /// <summary>
        /// 执行T-SQL语句，返回数据集
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public DataSet Query(string cmdText)
        {
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                this.InitData();
                if (this.m_MySqlConnection.State == ConnectionState.Closed)
                {
                    this.m_MySqlConnection.Open();
                }
                this.m_MySqlCommand.CommandType = CommandType.Text;
                this.m_MySqlCommand.CommandText = cmdText;
                mySqlDataAdapter.SelectCommand = this.m_MySqlCommand;
                // The shared command serves as the adapter's select; each result set becomes one
                // DataTable in ds.
                mySqlDataAdapter.Fill(ds);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (this.m_MySqlTransaction == null && this.m_MySqlConnection.State == ConnectionState.Open)
                {
                    this.m_MySqlConnection.Close();
                }
            }
            return ds;
        }
        /// <summary>
        /// 批量导入数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tableName"></param>
        public void BatchExec(DataTable dt, string tableName)
        {
            // The condition 0 = 1 matches no rows, so this returns only the target table's column
            // list, which decides which DataTable columns to keep.
            DataTable temp_dt = this.Query("select * from " + tableName + " where 0 = 1").Tables[0];
            List<DataColumn> columns = new List<DataColumn>();
            string insertFeild = "", insertValue = "";
            // Runs backwards so that RemoveAt does not shift indexes still to be visited. Unknown
            // columns are removed from the caller's DataTable itself.
            for (int i = (dt.Columns.Count - 1); i >= 0; i--)
            {
                if (!temp_dt.Columns.Contains(dt.Columns[i].ColumnName))
                {
                    dt.Columns.RemoveAt(i);
                }
            }
            // Builds a column list with matching @name placeholders. For example, columns Id and
            // Name give insert into T(Id,Name) values(@Id,@Name).
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (insertFeild != "")
                {
                    insertFeild += ",";
                    insertValue += ",";
                }
                insertFeild += dt.Columns[i].ColumnName;
                insertValue += "@" + dt.Columns[i].ColumnName;
                columns.Add(dt.Columns[i]);
            }
            // With insert true, the adapter sends rows in the Added state through InsertCommand.
            this.UpdateTable(dt, "insert into " + tableName + "(" + insertFeild + ") values(" + insertValue + ")", columns, true);
        }
        /// <summary>
        /// 批量更新数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cmdText"></param>
        public void BatchUpdateExec(DataTable dt, string cmdText)
        {
            // cmdText marks each value as [ColumnName]. For example, update T set Name=[Name]
            // where Id=[Id] becomes update T set Name=@Name where Id=@Id, and both columns become
            // parameters.
            List<DataColumn> columns = new List<DataColumn>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string mark = "[" + dt.Columns[i].ColumnName + "]";
                // The match ignores case. A column whose marker is absent is not bound.
                if (cmdText.IndexOf(mark, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    cmdText = cmdText.Replace(mark, "@" + dt.Columns[i].ColumnName, StringComparison.OrdinalIgnoreCase);
                    columns.Add(dt.Columns[i]);
                }
            }
            // With insert false, the adapter sends rows in the Modified state through
            // UpdateCommand.
            this.UpdateTable(dt, cmdText, columns, false);
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <returns></returns>
        public DataSet QueryProcedure(string strProcName, NameValueCollection paramNameValue)
        {
            // This public overload adds no output parameters.
            return this.QueryProcedure(strProcName, paramNameValue, new MySqlParameter[0]);
        }
        /// <summary>
        /// 执行存储过程，输入参数之后再加上输出参数，返回数据集
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <param name="outputParameters">执行后带回其值的输出参数</param>
        /// <returns></returns>
        private DataSet QueryProcedure(string strProcName, NameValueCollection paramNameValue, params MySqlParameter[] outputParameters)
        {
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                this.InitData();
                if (this.m_MySqlConnection.State == ConnectionState.Closed)
                {
                    this.m_MySqlConnection.Open();
                }
                this.m_MySqlCommand.CommandType = CommandType.StoredProcedure;
                this.m_MySqlCommand.CommandText = strProcName;
                // A null collection means no input parameters. For a key holding several values,
                // only the first is sent.
                if (paramNameValue != null)
                {
                    for (int i = 0; i < paramNameValue.Count; i++)
                    {
                        // Values come from a NameValueCollection, so every input is passed as a
                        // string.
                        this.m_MySqlCommand.Parameters.AddWithValue(paramNameValue.GetKey(i), paramNameValue.GetValues(i)[0]);
                    }
                }
                // The caller keeps references to these output parameters and reads their Value
                // after Fill.
                this.m_MySqlCommand.Parameters.AddRange(outputParameters);
                mySqlDataAdapter.SelectCommand = this.m_MySqlCommand;
                mySqlDataAdapter.Fill(ds);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Clearing happens even on failure, so the next call starts with an empty
                // parameter list; the output objects keep their values.
                this.m_MySqlCommand.Parameters.Clear();
                if (this.m_MySqlTransaction == null && this.m_MySqlConnection.State == ConnectionState.Open)
                {
                    this.m_MySqlConnection.Close();
                }
            }
            return ds;
        }
        /// <summary>
        /// 以带参数的命令逐行插入或更新DataTable的数据，参数取自各列的值
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cmdText">以@列名为参数的插入或更新语句</param>
        /// <param name="columns">作为参数的列</param>
        /// <param name="insert">真为插入新增的行，否则为更新修改过的行</param>
        private void UpdateTable(DataTable dt, string cmdText, List<DataColumn> columns, bool insert)
        {
            // Each listed column becomes a parameter bound through SourceColumn, so the adapter
            // fills it from that column of each row it sends.
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter();
            try
            {
                this.InitData();
                if (this.m_MySqlConnection.State == ConnectionState.Closed)
                {
                    this.m_MySqlConnection.Open();
                }
                this.m_MySqlCommand.CommandType = CommandType.Text;
                this.m_MySqlCommand.CommandText = cmdText;
                foreach (DataColumn column in columns)
                {
                    // Type mapping: string becomes VarChar with size 25000, DateTime becomes
                    // DateTime, and every other type becomes Decimal.
                    if (column.DataType == typeof(string))
                    {
                        this.m_MySqlCommand.Parameters.Add(new MySqlParameter("@" + column.ColumnName, MySqlDbType.VarChar, 25000, column.ColumnName));
                    }
                    else if (column.DataType == typeof(DateTime))
                    {
                        this.m_MySqlCommand.Parameters.Add(new MySqlParameter("@" + column.ColumnName, MySqlDbType.DateTime, 50, column.ColumnName));
                    }
                    else
                    {
                        this.m_MySqlCommand.Parameters.Add(new MySqlParameter("@" + column.ColumnName, MySqlDbType.Decimal, 50, column.ColumnName));
                    }
                }
                if (insert)
                {
                    mySqlDataAdapter.InsertCommand = this.m_MySqlCommand;
                }
                else
                {
                    mySqlDataAdapter.UpdateCommand = this.m_MySqlCommand;
                }
                // A failing row records its error in the row's RowError, and the remaining rows
                // are still sent instead of an exception being thrown.
                mySqlDataAdapter.ContinueUpdateOnError = true;
                // Runs the command once per qualifying row and accepts the changes of each row
                // that succeeds.
                mySqlDataAdapter.Update(dt);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                this.m_MySqlCommand.Parameters.Clear();
                if (this.m_MySqlTransaction == null && this.m_MySqlConnection.State == ConnectionState.Open)
                {
                    this.m_MySqlConnection.Close();
                }
            }
        }
        /// <summary>
        /// Builds the objects only on the first call; afterwards it does nothing.
        /// </summary>
        private void InitData()
        {
            if (this.m_DBConnString == null)
            {
                this.CreateConnetionString();
                this.CreateConnection();
                this.CreateCommand();
            }
        }
        private void CreateConnetionString()
        {
            // Each value is placed by plain text replacement of its bracketed marker. For example,
            // DBName shop and ServerName db1 give database=shop;server=db1.
            if (this.m_ServerName != "" && this.m_DBName != "" && this.m_UserID != "" &&
                this.m_Password != "")
            {
                this.m_DBConnString = "Persist Security Info=False;database=[0];server=[1];user id=[2]; pwd=[3];Connect Timeout=[4];CharSet=[5]";
                this.m_DBConnString = this.m_DBConnString.Replace("[0]", this.m_DBName);
                this.m_DBConnString = this.m_DBConnString.Replace("[1]", this.m_ServerName);
                this.m_DBConnString = this.m_DBConnString.Replace("[2]", this.m_UserID);
                this.m_DBConnString = this.m_DBConnString.Replace("[3]", this.m_Password);
                this.m_DBConnString = this.m_DBConnString.Replace("[4]", this.m_Timeout.ToString());
                this.m_DBConnString = this.m_DBConnString.Replace("[5]", this.m_CharSet);
            }
            else
            {
                throw new Exception(PERMISSIONERRORTEXT);
            }
        }
        /// <summary>
        /// Reuses an existing connection object and only sets its connection string.
        /// </summary>
        private void CreateConnection()
        {
            if (this.m_MySqlConnection == null)
            {
                this.m_MySqlConnection = new MySqlConnection();
            }
            this.m_MySqlConnection.ConnectionString = this.m_DBConnString;
        }
        /// <summary>
        /// Reuses an existing command object and binds it to the shared connection.
        /// </summary>
        private void CreateCommand()
        {
            if (this.m_MySqlCommand == null)
            {
                this.m_MySqlCommand = new MySqlCommand();
            }
            this.m_MySqlCommand.Connection = this.m_MySqlConnection;
        }
    }
}
