/*
 * Runs SQL text and stored procedures against SQL Server through one SqlConnection and one
 * SqlCommand that the instance creates on first use and reuses, so calls on one instance must not
 * overlap. ServerName, DBName, UserID and Password must all be set before the first call, because
 * InitData builds the connection string only once and later changes are ignored. Each call opens
 * the connection if it is closed and closes it when done, and Exec runs inside a transaction.
 * BatchExec and BatchUpdateExec both hand a parameterised statement to UpdateTable, which binds
 * @column parameters to DataTable rows.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace RenveRix.DB
{
	/// <summary>
	/// 实现微软SQL数据器类。通过该类可以执行一些SQL语句，存储过程等。
	/// </summary>
	public class MsDBOperator : IDBOperator
	{
		#region 成员变量
		/// <summary>
		/// SQL连接对象。
		/// </summary>
		private SqlConnection sqlConnection;
		/// <summary>
		/// SQL命令行对象。
		/// </summary>
		private SqlCommand sqlCommand;
		/// <summary>
		/// SQL事务对象。
		/// </summary>
		private SqlTransaction sqlTransaction;
	
		/// <summary>
		/// 数据库连接对象。
		/// </summary>
		private string DBConnString;
		/// <summary>
		/// 数据库服务器名称。
		/// </summary>
		public string ServerName;
		/// <summary>
		/// 数据库名称。
		/// </summary>
		public string DBName;
		/// <summary>
		/// 数据库用户ID。
		/// </summary>
		public string UserID;
		/// <summary>
		/// 数据库用户密码。
		/// </summary>
		public string Password;
		#endregion

		#region 构造函数
		/// <summary>
		/// 初始化类的一个新实例。
		/// </summary>
		public MsDBOperator()
		{
			// A null string is the signal InitData uses to build the connection and command.
			DBConnString=null;
		}
		#endregion

		#region 私有函数
		/// <summary>
		/// 初始化数据库连接。
		/// </summary>
		private void InitData()
		{
			// Runs its setup only on the first call; if CreateConnetionString throws, DBConnString
			// stays null and the next call tries again.
			if(DBConnString==null)
			{
				this.CreateConnetionString();
				this.CreateConnection();
				this.CreateCommand();
			}
		}
		#endregion

		#region 接口成员

		/// <summary>
		/// 执行SQL查询语句，返回DataSet。
		/// </summary>
		/// <param name="cmdText">包含一条SQL语句。</param>
		/// <returns>执行SQL查询语句，返回DataSet。</returns>
		public DataSet Query(string cmdText)
		{
			SqlDataAdapter da=new SqlDataAdapter();
			DataSet dataSet=new DataSet();

			try
			{	
				InitData();
				if(sqlConnection.State==ConnectionState.Closed)
				{
					sqlConnection.Open();
				}
				// The shared command may still hold parameters and the StoredProcedure type from a
				// previous call, so both are reset here.
				sqlCommand.Parameters.Clear();
				sqlCommand.CommandType=CommandType.Text;
				sqlCommand.CommandText=cmdText;

				da.SelectCommand=sqlCommand;
				da.Fill(dataSet);
			}
			catch(Exception e)
			{
				// Only the message survives, with the SQL text appended; the original exception
				// type and stack are replaced.
				throw new SystemException(e.Message+"\n"+cmdText);
			}
			finally
			{
				if(sqlConnection.State==ConnectionState.Open)
				{
					sqlConnection.Close();
				}
			}

			return dataSet;
		}

		/// <summary>
		/// 执行SQL语句，返回影响的记录数。
		/// </summary>
		/// <param name="cmdText">SQL语句。</param>
		/// <returns>影响的记录数。</returns>
		public int Exec(string cmdText)
		{
			// Called outside the try, so a missing setting throws without the SQL text attached.
			this.InitData();

			sqlCommand.Parameters.Clear();
			sqlCommand.CommandType=CommandType.Text;
			sqlCommand.CommandText=cmdText;

			int retint;

			try
			{
				// Opens the connection and attaches a new transaction to the shared command;
				// Commit then closes the connection.
				BeginTranscation();

				retint=sqlCommand.ExecuteNonQuery();
			
				Commit();
			}
			catch(Exception e)
			{
				// Rolls back only when a transaction was started, then rethrows with the statement
				// text.
				if(sqlTransaction!=null)
					Rollback();
				throw new SystemException(e.Message+"\n"+cmdText);
			}

			return retint;
		}

		/// <summary>
		/// 批量插入DataTable数据到指定的表中。
		/// </summary>
		/// <param name="dt">包含数据的DataTable。</param>
		/// <param name="tableName">批量导入时的表名。</param>
		public void BatchExec(DataTable	dt,string tableName)
		{
			// Matches no row and returns only the target table's columns, which are used to filter
			// dt.
			string cmdText="select * from "+tableName+" where 0 = 1";
			
			DataTable temp_dt=Query(cmdText).Tables[0];

			List<DataColumn> columns=new List<DataColumn>();
			string insertFeild="",insertValue="";

			// Iterates backwards so RemoveAt does not skip columns; the caller's DataTable loses
			// every column the table lacks.
			for(int i=(dt.Columns.Count-1);i>=0;i--)
			{
				if(!temp_dt.Columns.Contains(dt.Columns[i].ColumnName))
				{
					dt.Columns.RemoveAt(i);
				}
			}

			for (int i=0;i<dt.Columns.Count;i++)
			{
				if(insertFeild!="")
				{
					insertFeild+=",";
					insertValue+=",";
				}
				insertFeild+=dt.Columns[i].ColumnName;
				insertValue+="@"+dt.Columns[i].ColumnName;
				// Keeps the DataColumn objects in statement order so UpdateTable can make one
				// parameter per @name.
				columns.Add(dt.Columns[i]);
			}

			// With insert true, the adapter writes rows in the Added state through the insert
			// statement.
			UpdateTable(dt,"insert into "+tableName+"("+insertFeild+") values("+insertValue+")",columns,true);
		}

		/// <summary>
		/// 批量更新DataTable数据到指定的表中。
		/// </summary>
		/// <param name="dt">包含数据的DataTable。</param>
		/// <param name="cmdText">批量导入时的表名</param>
		public void BatchUpdateExec(DataTable	dt,string cmdText)
		{
			List<DataColumn> columns=new List<DataColumn>();

			for (int i=0;i<dt.Columns.Count;i++)
			{
				string mark="["+dt.Columns[i].ColumnName+"]";
				// The search and replace ignore case: with columns ID and Name, update T set
				// name=[name] where id=[id] becomes update T set name=@Name where id=@ID.
				// SqlClient binds by name, so no reordering is needed.
				if(cmdText.IndexOf(mark,StringComparison.OrdinalIgnoreCase)!=-1)
				{
					cmdText=cmdText.Replace(mark,"@"+dt.Columns[i].ColumnName,StringComparison.OrdinalIgnoreCase);
					columns.Add(dt.Columns[i]);
				}
			}

			UpdateTable(dt,cmdText,columns,false);
		}

		/// <summary>
		/// 以带参数的命令逐行插入或更新DataTable的数据，参数取自各列的值。
		/// </summary>
		/// <param name="dt">包含数据的DataTable。</param>
		/// <param name="cmdText">以@列名为参数的插入或更新语句。</param>
		/// <param name="columns">作为参数的列。</param>
		/// <param name="insert">真为插入新增的行，否则为更新修改过的行。</param>
		private void UpdateTable(DataTable dt,string cmdText,List<DataColumn> columns,bool insert)
		{
			SqlDataAdapter da=new SqlDataAdapter();

			try
			{
				InitData();
				if(sqlConnection.State==ConnectionState.Closed)
				{
					sqlConnection.Open();
				}
				sqlCommand.Parameters.Clear();
				sqlCommand.CommandType=CommandType.Text;
				sqlCommand.CommandText=cmdText;

				foreach(DataColumn column in columns)
				{
					if(column.DataType==typeof(string))
					{
						// Strings go as VarChar of size 25000, DateTime as DateTime, and every
						// other type, integers included, as Decimal; each parameter reads its
						// value from the column of the same name.
						sqlCommand.Parameters.Add(new SqlParameter("@"+column.ColumnName,SqlDbType.VarChar,25000,column.ColumnName));
					}
					else if(column.DataType==typeof(DateTime))
					{
						sqlCommand.Parameters.Add(new SqlParameter("@"+column.ColumnName,SqlDbType.DateTime,50,column.ColumnName));
					}
					else
					{
						sqlCommand.Parameters.Add(new SqlParameter("@"+column.ColumnName,SqlDbType.Decimal,50,column.ColumnName));
					}
				}

				// The same shared command serves as the insert or the update command; since the
				// connection is already open, the adapter leaves it open and the finally block
				// closes it.
				if(insert)
				{
					da.InsertCommand=sqlCommand;
				}
				else
				{
					da.UpdateCommand=sqlCommand;
				}
				// A failed row gets a RowError and the rest are still sent.
				da.ContinueUpdateOnError=true;
				da.Update(dt);
			}
			catch(Exception e)
			{
				throw new SystemException(e.Message+"\n"+cmdText);
			}
			finally
			{
				if(sqlConnection.State==ConnectionState.Open)
				{
					sqlConnection.Close();
				}
			}
		}

		#endregion

		#region 实现事务管理部分
		/// <summary>
		/// 开始一个数据库事务。
		/// </summary>
		private void BeginTranscation()
		{
			if(sqlConnection.State==ConnectionState.Closed)
			{
				sqlConnection.Open();
			}

			sqlTransaction=sqlConnection.BeginTransaction();
			sqlCommand.Transaction=sqlTransaction;
		}
		
		/// <summary>
		/// 提交一个事务。
		/// </summary>
		private void Commit()
		{
			// Committing closes the connection and clears the field, so the next Exec starts a new
			// transaction.
			if(sqlTransaction==null)
				throw new SystemException("请先运行一个数据库事务，才可以进行事务提交操作！");

			sqlTransaction.Commit();
			sqlConnection.Close();
			sqlTransaction=null;
		}

		/// <summary>
		/// 回退一个事务。
		/// </summary>
		private void Rollback()
		{
			if(sqlTransaction==null)
				throw new SystemException("请先运行一个数据库事务，才可以进行事务回滚操作！");

			sqlTransaction.Rollback();
			sqlConnection.Close();
			sqlTransaction=null;
		}
		#endregion

		#region 初始化SQL连接。
		/// <summary>
		/// 设置链接字符串。
		/// </summary>
		private void CreateConnetionString()
		{
			try
			{					
				// All four settings must be non-null; otherwise the exception is rethrown, keeping
				// only its message.
				if(ServerName!=null && DBName!=null && UserID!=null && Password!=null)
				{
					// Uses a SQL Server login with User ID and Password and turns Integrated
					// Security off.
					string connString="Connect Timeout=300000";
					connString+=";Data Source=" + ServerName;
					connString+=";User ID=" + UserID;
					connString+=";Password=" + Password;
					connString+=";Integrated Security=false";
					connString+=";Initial Catalog=" + DBName;
					
					DBConnString=connString;
				}
				else
				{
					throw new SystemException("访问连接的权限不对");
				}
			}
			catch(Exception e)
			{
				throw new SystemException(e.Message);
			}
		}
		/// <summary>
		/// 设置数据库连接对象。
		/// </summary>
		private void CreateConnection()
		{
			// Created once and afterwards only re-pointed at the connection string.
			if(sqlConnection==null)
			{
				sqlConnection=new SqlConnection();
			}
			sqlConnection.ConnectionString=DBConnString;
		}

		/// <summary>
		/// 设置SqlCommand对象。
		/// </summary>
		private void CreateCommand()
		{
			if(sqlCommand==null)
			{
				sqlCommand=new SqlCommand();
			}
			sqlCommand.Connection=sqlConnection;
		}
		#endregion

		/// <summary>
		/// 执行SQL存储过程。
		/// </summary>
		/// <param name="strProcName">执行SQL存储过程名字。</param>
		/// <param name="paramNameValue">值为提升的参数值（参数名称，值）对。</param>
		/// <returns>包含了ReturnValue等对应类型对象。</returns>
		public ProcedureReturnValue ExecProcedure(string strProcName,NameValueCollection paramNameValue)
		{
			SqlDataAdapter da;
			DataSet ds;

			SqlParameter returnValue,messageValue;
			try 
			{
				InitData();
				if(sqlConnection.State==ConnectionState.Closed)
				{
					sqlConnection.Open();
				}

				sqlCommand.CommandType=CommandType.StoredProcedure;
				sqlCommand.CommandText=strProcName;
				sqlCommand.Parameters.Clear();

				//为命令添加参数.
				if(paramNameValue!=null)
				{
					// Each name/value pair becomes an input parameter, using only the first value
					// stored under its key, passed as a string.
					for(int i=0;i<paramNameValue.Count;i++)
					{
						string parameterName=paramNameValue.GetKey(i).ToString();
						string parameterValue=paramNameValue.GetValues(i).GetValue(0).ToString();

						SqlParameter parameter=new System.Data.SqlClient.SqlParameter(parameterName,parameterValue);
						parameter.Direction=ParameterDirection.Input;
						sqlCommand.Parameters.Add(parameter);
					}
				}
				//添加常规参数。
				returnValue=new System.Data.SqlClient.SqlParameter("@on_Ret",System.Data.SqlDbType.BigInt);
				// Two output parameters, @on_Ret as a 64-bit integer and @ov_Message of up to 200
				// characters, are always appended, so the called procedure must declare both.
				returnValue.DbType=System.Data.DbType.Int64;
				returnValue.Direction=System.Data.ParameterDirection.Output;
				sqlCommand.Parameters.Add(returnValue);

				messageValue=new System.Data.SqlClient.SqlParameter(); 
				messageValue.ParameterName ="@ov_Message"; 
				messageValue.DbType = System.Data.DbType.String; 
				messageValue.Size = 200; 
				messageValue.Direction = System.Data.ParameterDirection.Output; 
				sqlCommand.Parameters.Add(messageValue);

				da=new SqlDataAdapter();
				ds=new DataSet();

				da.SelectCommand=sqlCommand;
				// Fill runs the procedure and reads every result set; output values are filled in
				// once its reader closes.
				da.Fill(ds);
			}
			catch(Exception e)
			{
				// Rethrown without the procedure name, unlike Query and Exec.
				throw e;
			}
			finally
			{
				if(sqlConnection.State==ConnectionState.Open)
				{
					sqlConnection.Close();
				}
			}

			// Output values are read after the connection is closed; a DBNull value becomes an
			// empty string.
			return new ProcedureReturnValue(returnValue.Value.ToString(),messageValue.Value.ToString(),ds);
		}

		/// <summary>
		/// 执行SQL存储过程。
		/// </summary>
		/// <param name="strProcName">执行SQL存储过程名字。</param>
		/// <param name="paramNameValue">值为提升的参数值（参数名称，值）对。</param>
		/// <returns>返回结果集。</returns>
		public DataSet QueryProcedure(string strProcName,NameValueCollection paramNameValue)
		{
			SqlDataAdapter da;
			DataSet ds;

			try
			{
				InitData();
				if(sqlConnection.State==ConnectionState.Closed)
				{
					sqlConnection.Open();
				}

				// Same input parameters as ExecProcedure but no output parameters, so only the
				// result sets come back.
				sqlCommand.CommandType=CommandType.StoredProcedure;
				sqlCommand.CommandText=strProcName;
				sqlCommand.Parameters.Clear();

				//为命令添加参数.
				if(paramNameValue!=null)
				{
					for(int i=0;i<paramNameValue.Count;i++)
					{
						string parameterName=paramNameValue.GetKey(i).ToString();
						string parameterValue=paramNameValue.GetValues(i).GetValue(0).ToString();

						SqlParameter parameter=new System.Data.SqlClient.SqlParameter(parameterName,parameterValue);
						parameter.Direction=ParameterDirection.Input;
						sqlCommand.Parameters.Add(parameter);
					}
				}

				da=new SqlDataAdapter();
				ds=new DataSet();

				da.SelectCommand=sqlCommand;
				da.Fill(ds);
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				if(sqlConnection.State==ConnectionState.Open)
				{
					sqlConnection.Close();
				}
			}

			return ds;
		}
	}
}
