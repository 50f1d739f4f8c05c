using System;
using System.Data;
using Oracle.DataAccess.Client;
using System.Collections.Specialized;
namespace RenveRix.DB
{
    public class OracleDBOperator : IDBOperator
    {
        #region "常量"
        private const string PERMISSIONERRORTEXT = "用户权限缺少！";
        #endregion
        #region "变量"
        private string m_DBConnString;
        private OracleConnection m_OracleConnection;
        private OracleCommand m_OracleCommand;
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
            return null;
        }
        /// <summary>
        /// 执行T-SQL语句
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns>受影响的行数</returns>
        public int Exec(string cmdText)
        {
            int iReturl = 0;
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
                iReturl = this.m_OracleCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {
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
            return iReturl;
        }
        /// <summary>
        /// 执行T-SQL语句，返回数据集
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public DataSet Query(string cmdText)
        {
            OracleDataAdapter m_OracleDataAdapter = new OracleDataAdapter();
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
                m_OracleDataAdapter.SelectCommand = this.m_OracleCommand;
                m_OracleDataAdapter.Fill(ds);
            }
            catch (Exception ex)
            {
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
        }
        /// <summary>
        /// 批量更新数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cmdText"></param>
        public void BatchUpdateExec(DataTable dt, string cmdText)
        {
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <returns></returns>
        public DataSet QueryProcedure(string strProcName, NameValueCollection paramNameValue)
        {
            return null;
        }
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
            if (this.m_UserID == null || this.m_Password == null || this.m_DataSource == null)
            {
                throw new Exception(PERMISSIONERRORTEXT);
            }
            this.m_DBConnString = "User Id=[UserID];Password=[Password];Data Source=[DataSource];";
            this.m_DBConnString = this.m_DBConnString.Replace("[UserID]", this.m_UserID);
            this.m_DBConnString = this.m_DBConnString.Replace("[Password]", this.m_Password);
            this.m_DBConnString = this.m_DBConnString.Replace("[DataSource]", this.m_DataSource);
            this.m_DBConnString = this.m_DBConnString.Replace("[ProviderName]", this.m_ProviderName);
        }
        private void CreateConnection()
        {
            if (this.m_OracleConnection == null)
            {
                this.m_OracleConnection = new OracleConnection();
            }
            this.m_OracleConnection.ConnectionString = this.m_DBConnString;
        }
        private void CreateCommand()
        {
            if (this.m_OracleCommand == null)
            {
                this.m_OracleCommand = new OracleCommand();
            }
            this.m_OracleCommand.Connection = this.m_OracleConnection;
        }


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

        public void Commit()
        {
            this.InitData();
            this.m_OracleTransaction.Commit();
            this.m_OracleConnection.Close();
            this.m_OracleTransaction = null;
        }

        public void Rollback()
        {
            this.InitData();
            this.m_OracleTransaction.Rollback();
            this.m_OracleConnection.Close();
            this.m_OracleTransaction = null;
        }
    }
}
