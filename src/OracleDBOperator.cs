/*
 * Gives Oracle, through Oracle.DataAccess, the same operations as the MySQL operator: text SQL,
 * stored procedures, and batch insert or update from a DataTable. One connection string,
 * connection and command are built on the first InitData call from UserID, Password and
 * DataSource, and they are then shared by every call. Each operation opens the connection if it is
 * closed, and closes it afterwards unless BeginTranscation has stored a transaction in
 * m_OracleTransaction. Parameters use :name placeholders with BindByName, so they are matched by
 * name rather than by position. Provider errors reach the caller with their original exception
 * type.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using System.Collections.Generic;
using System.Collections.Specialized;
namespace RenveRix.DB
{
    public class OracleDBOperator : IDBOperator
    {
        #region "常量"
        /// <summary>
        /// Thrown by CreateConnetionString when UserID, Password or DataSource is null.
        /// </summary>
        private const string PERMISSIONERRORTEXT = "用户权限缺少！";
        #endregion
        #region "变量"
        /// <summary>
        /// Stays null until the first InitData call; once it is non-null, InitData skips rebuilding
        /// the connection and command.
        /// </summary>
        private string m_DBConnString;
        private OracleConnection m_OracleConnection;
        /// <summary>
        /// Reused by every operation; the procedure and batch paths clear its parameters when they
        /// finish.
        /// </summary>
        private OracleCommand m_OracleCommand;
        /// <summary>
        /// Non-null only between BeginTranscation and Commit or Rollback; the finally blocks keep
        /// the connection open while it is set.
        /// </summary>
        private OracleTransaction m_OracleTransaction;
        #endregion
        #region "需要用户指定的信息"
        private string m_UserID;
        private string m_Password;
        private string m_DataSource;
        private string m_ProviderName;
        #endregion
        public OracleDBOperator()
            : base()
        {
        }
        #region "属性"
        /// <summary>
        /// The credential setters only store values; they are read once, by the first InitData
        /// call.
        /// </summary>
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
        public string DataSource
        {
            get
            {
                return this.m_DataSource;
            }
            set
            {
                this.m_DataSource = value;
            }
        }
        public string ProviderName
        {
            get
            {
                return this.m_ProviderName;
            }
            set
            {
                this.m_ProviderName = value;
            }
        }
        #endregion
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <returns></returns>
        public ProcedureReturnValue ExecProcedure(string strProcName, NameValueCollection paramNameValue)
        {
            // The procedure must declare OUT parameters named on_Ret and ov_Message, which are
            // matched by name through BindByName.
            OracleParameter returnValue = new OracleParameter("on_Ret", OracleDbType.Decimal, ParameterDirection.Output);
            OracleParameter messageValue = new OracleParameter("ov_Message", OracleDbType.Varchar2, ParameterDirection.Output);
            // A Varchar2 output parameter needs a size; values up to 200 characters can be
            // returned.
            messageValue.Size = 200;
            DataSet ds = this.QueryProcedure(strProcName, paramNameValue, returnValue, messageValue);
            // Both outputs are converted to text for ProcedureReturnValue, together with any
            // result sets.
            return new ProcedureReturnValue(returnValue.Value.ToString(), messageValue.Value.ToString(), ds);
        }
        /// <summary>
        /// 执行T-SQL语句
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns>受影响的行数</returns>
        public int Exec(string cmdText)
        {
            // Holds the affected-row count so that it can be returned after the finally block
            // closes the connection.
            int iReturn = 0;
            try
            {
                this.InitData();
                //如果连接已关闭
                if (this.m_OracleConnection.State == ConnectionState.Closed)
                {
                    this.m_OracleConnection.Open();
                }
                this.m_OracleCommand.CommandType = CommandType.Text;
                this.m_OracleCommand.CommandText = cmdText;
                // For DML statements this is the number of rows changed.
                iReturn = this.m_OracleCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // The bare rethrow keeps both the original exception and its stack trace.
                throw;
            }
            finally
            {
                // Inside a transaction the connection stays open for later calls and for Commit or
                // Rollback.
                if (this.m_OracleTransaction == null)
                {
                    if (this.m_OracleConnection.State == ConnectionState.Open)
                    {
                        this.m_OracleConnection.Close();
                    }
                }
            }
            return iReturn;
        }
        /// <summary>
        /// 执行T-SQL语句，返回数据集
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public DataSet Query(string cmdText)
        {
            OracleDataAdapter oracleDataAdapter = new OracleDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                this.InitData();
                //如果连接已关闭
                if (this.m_OracleConnection.State == ConnectionState.Closed)
                {
                    this.m_OracleConnection.Open();
                }
                this.m_OracleCommand.CommandType = CommandType.Text;
                this.m_OracleCommand.CommandText = cmdText;
                //执行SQL语句
                oracleDataAdapter.SelectCommand = this.m_OracleCommand;
                // Each result set becomes one DataTable in ds.
                oracleDataAdapter.Fill(ds);
            }
            catch (Exception ex)
            {
                // Rethrowing the caught object keeps its type, but the stack trace then starts at
                // this line.
                throw ex;
            }
            finally
            {
                if (this.m_OracleTransaction == null)
                {
                    if (this.m_OracleConnection.State == ConnectionState.Open)
                    {
                        this.m_OracleConnection.Close();
                    }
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
            // The condition 0 = 1 matches no rows, so only the target table's column list comes
            // back to filter the DataTable.
            DataTable temp_dt = this.Query("select * from " + tableName + " where 0 = 1").Tables[0];
            List<DataColumn> columns = new List<DataColumn>();
            string insertFeild = "", insertValue = "";
            // Runs backwards so that RemoveAt does not shift indexes still to be visited; unknown
            // columns are removed from the caller's DataTable.
            for (int i = (dt.Columns.Count - 1); i >= 0; i--)
            {
                if (!temp_dt.Columns.Contains(dt.Columns[i].ColumnName))
                {
                    dt.Columns.RemoveAt(i);
                }
            }
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (insertFeild != "")
                {
                    insertFeild += ",";
                    insertValue += ",";
                }
                insertFeild += dt.Columns[i].ColumnName;
                // Uses Oracle :name placeholders. For example, columns ID and NAME give insert
                // into T(ID,NAME) values(:ID,:NAME).
                insertValue += ":" + dt.Columns[i].ColumnName;
                columns.Add(dt.Columns[i]);
            }
            // Rows in the Added state are inserted through InsertCommand.
            this.UpdateTable(dt, "insert into " + tableName + "(" + insertFeild + ") values(" + insertValue + ")", columns, true);
        }
        /// <summary>
        /// 批量更新数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cmdText"></param>
        public void BatchUpdateExec(DataTable dt, string cmdText)
        {
            List<DataColumn> columns = new List<DataColumn>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // [ColumnName] markers, matched regardless of case, become :ColumnName. For
                // example, set NAME=[NAME] where ID=[ID] becomes set NAME=:NAME where ID=:ID.
                string mark = "[" + dt.Columns[i].ColumnName + "]";
                if (cmdText.IndexOf(mark, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    cmdText = cmdText.Replace(mark, ":" + dt.Columns[i].ColumnName, StringComparison.OrdinalIgnoreCase);
                    columns.Add(dt.Columns[i]);
                }
            }
            // Rows in the Modified state are sent through UpdateCommand.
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
            return this.QueryProcedure(strProcName, paramNameValue, new OracleParameter[0]);
        }
        /// <summary>
        /// 执行存储过程，输入参数之后再加上输出参数，返回数据集
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <param name="outputParameters">执行后带回其值的输出参数</param>
        /// <returns></returns>
        private DataSet QueryProcedure(string strProcName, NameValueCollection paramNameValue, params OracleParameter[] outputParameters)
        {
            OracleDataAdapter oracleDataAdapter = new OracleDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                this.InitData();
                //如果连接已关闭
                if (this.m_OracleConnection.State == ConnectionState.Closed)
                {
                    this.m_OracleConnection.Open();
                }
                this.m_OracleCommand.CommandType = CommandType.StoredProcedure;
                this.m_OracleCommand.CommandText = strProcName;
                // By default ODP.NET binds parameters by position; by name, the inputs and the
                // appended outputs only need names matching the procedure's arguments.
                this.m_OracleCommand.BindByName = true;
                if (paramNameValue != null)
                {
                    for (int i = 0; i < paramNameValue.Count; i++)
                    {
                        // Only the first value of each key is sent, as a string.
                        this.m_OracleCommand.Parameters.Add(new OracleParameter(paramNameValue.GetKey(i), paramNameValue.GetValues(i)[0]));
                    }
                }
                // Outputs go after the inputs, and the caller reads their Value once Fill returns.
                foreach (OracleParameter outputParameter in outputParameters)
                {
                    this.m_OracleCommand.Parameters.Add(outputParameter);
                }
                oracleDataAdapter.SelectCommand = this.m_OracleCommand;
                oracleDataAdapter.Fill(ds);
            }
            finally
            {
                // Runs even on failure, so the shared command starts the next call with no
                // parameters.
                this.m_OracleCommand.Parameters.Clear();
                if (this.m_OracleTransaction == null)
                {
                    if (this.m_OracleConnection.State == ConnectionState.Open)
                    {
                        this.m_OracleConnection.Close();
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// 以带参数的命令逐行插入或更新DataTable的数据，参数取自各列的值
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cmdText">以:列名为参数的插入或更新语句</param>
        /// <param name="columns">作为参数的列</param>
        /// <param name="insert">真为插入新增的行，否则为更新修改过的行</param>
        private void UpdateTable(DataTable dt, string cmdText, List<DataColumn> columns, bool insert)
        {
            OracleDataAdapter oracleDataAdapter = new OracleDataAdapter();
            try
            {
                this.InitData();
                //如果连接已关闭
                if (this.m_OracleConnection.State == ConnectionState.Closed)
                {
                    this.m_OracleConnection.Open();
                }
                this.m_OracleCommand.CommandType = CommandType.Text;
                this.m_OracleCommand.CommandText = cmdText;
                // Binding by name matters here: the parameter list follows DataTable column order,
                // which can differ from the order of the markers in cmdText.
                this.m_OracleCommand.BindByName = true;
                foreach (DataColumn column in columns)
                {
                    // Type mapping: string becomes Varchar2 with size 25000, DateTime becomes
                    // Date, and every other type becomes Decimal; SourceColumn feeds each row's
                    // values in.
                    if (column.DataType == typeof(string))
                    {
                        this.m_OracleCommand.Parameters.Add(new OracleParameter(column.ColumnName, OracleDbType.Varchar2, 25000, column.ColumnName));
                    }
                    else if (column.DataType == typeof(DateTime))
                    {
                        this.m_OracleCommand.Parameters.Add(new OracleParameter(column.ColumnName, OracleDbType.Date, 50, column.ColumnName));
                    }
                    else
                    {
                        this.m_OracleCommand.Parameters.Add(new OracleParameter(column.ColumnName, OracleDbType.Decimal, 50, column.ColumnName));
                    }
                }
                if (insert)
                {
                    oracleDataAdapter.InsertCommand = this.m_OracleCommand;
                }
                else
                {
                    oracleDataAdapter.UpdateCommand = this.m_OracleCommand;
                }
                // The adapter does not continue on error, so the first failing row raises an
                // exception and later rows are not sent.
                oracleDataAdapter.Update(dt);
            }
            finally
            {
                // Cleared before the connection is closed, whether or not Update succeeded.
                this.m_OracleCommand.Parameters.Clear();
                if (this.m_OracleTransaction == null)
                {
                    if (this.m_OracleConnection.State == ConnectionState.Open)
                    {
                        this.m_OracleConnection.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Builds the objects only on the first call; later property changes are ignored.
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
            // Only null values are rejected; an empty string passes this check.
            if (this.m_UserID == null || this.m_Password == null || this.m_DataSource == null)
            {
                throw new Exception(PERMISSIONERRORTEXT);
            }
            // Values replace the bracketed markers by plain text. For example, UserID app and
            // DataSource db1 give User Id=app;...;Data Source=db1;.
            this.m_DBConnString = "User Id=[UserID];Password=[Password];Data Source=[DataSource];";
            this.m_DBConnString = this.m_DBConnString.Replace("[UserID]", this.m_UserID);
            this.m_DBConnString = this.m_DBConnString.Replace("[Password]", this.m_Password);
            this.m_DBConnString = this.m_DBConnString.Replace("[DataSource]", this.m_DataSource);
            this.m_DBConnString = this.m_DBConnString.Replace("[ProviderName]", this.m_ProviderName);
        }
        /// <summary>
        /// Reuses an existing connection object and only sets its connection string.
        /// </summary>
        private void CreateConnection()
        {
            if (this.m_OracleConnection == null)
            {
                this.m_OracleConnection = new OracleConnection();
            }
            this.m_OracleConnection.ConnectionString = this.m_DBConnString;
        }
        /// <summary>
        /// Reuses an existing command object and binds it to the shared connection.
        /// </summary>
        private void CreateCommand()
        {
            if (this.m_OracleCommand == null)
            {
                this.m_OracleCommand = new OracleCommand();
            }
            this.m_OracleCommand.Connection = this.m_OracleConnection;
        }


        /// <summary>
        /// While the stored transaction is non-null, every operation leaves the connection open
        /// instead of closing it.
        /// </summary>
        public void BeginTranscation()
        {
            this.InitData();
            //如果连接已关闭
            if (this.m_OracleConnection.State == ConnectionState.Closed)
            {
                this.m_OracleConnection.Open();
            }
            this.m_OracleTransaction = this.m_OracleConnection.BeginTransaction();
        }

        /// <summary>
        /// Requires an earlier BeginTranscation. After committing, it closes the connection and
        /// clears the field, so operations go back to closing after each call.
        /// </summary>
        public void Commit()
        {
            this.InitData();
            this.m_OracleTransaction.Commit();
            this.m_OracleConnection.Close();
            this.m_OracleTransaction = null;
        }

        /// <summary>
        /// Rolls back everything since BeginTranscation, then closes the connection and clears the
        /// field, as Commit does.
        /// </summary>
        public void Rollback()
        {
            this.InitData();
            this.m_OracleTransaction.Rollback();
            this.m_OracleConnection.Close();
            this.m_OracleTransaction = null;
        }
    }
}
