/*
 * Runs SQL against an Access database file through the Jet OLE DB provider, building a new
 * OleDbConnection for every call from DBPath, DBName and the optional UserID and Password, so
 * property changes apply to the next call. Query fills a DataSet and Exec returns the affected row
 * count; both close the connection before returning or rethrowing. BatchExec reads the target
 * table's columns with a query that matches no rows, drops DataTable columns the table lacks, and
 * inserts the rows through an OleDbDataAdapter. BatchUpdateExec turns [column] marks in a caller's
 * statement into parameters fed from each changed row.
 */
using System;
using System.Data.OleDb;
using System.Data;

namespace RenveRix.DB
{
	/// <summary>
	/// ACCESS数据库操作器类。
	/// </summary>
	public class AccessDBOperator : IDBOperator
	{
		#region 成员变量

		/// <summary>
		/// Rebuilt from the other fields by CreateConnetionString on every call; nothing reads a
		/// previous value.
		/// </summary>
		private string m_DBConnString;
		private string m_UserID;
		private string m_Password;
		private string m_DBName;
		private string m_DBPath;
		#endregion

		#region 构造函数
		/// <summary>
		/// 初始化类的一个新实例。
		/// </summary>
		public AccessDBOperator()
		{
			// Empty strings make CreateConnetionString leave out the User ID and password parts;
			// DBName and DBPath stay null until set.
			m_UserID="";
			m_Password="";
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
			DataSet ds=new DataSet();
			OleDbConnection oleDBConnection=null;

			try
			{
				oleDBConnection=this.CreateConnection();

				OleDbCommand myCommand=oleDBConnection.CreateCommand();
				OleDbDataAdapter myAdapter=new OleDbDataAdapter();
			
				myCommand.CommandText=cmdText;
				myAdapter.SelectCommand=myCommand;
			
				oleDBConnection.Open();
				
				myAdapter.Fill(ds);
				oleDBConnection.Close();
			}
			catch(Exception e)
			{
				// The connection is null when CreateConnection itself threw, so it is closed only
				// if it was created.
				if(oleDBConnection!=null)
					oleDBConnection.Close();

				throw e;
			}

			return ds;
		}

		/// <summary>
		/// 执行SQL语句，返回影响的记录数。
		/// </summary>
		/// <param name="cmdText">SQL语句。</param>
		/// <returns>影响的记录数。</returns>
		public int Exec(string cmdText)
		{
			int resultValue;
			OleDbConnection oleDBConnection=null;

			try
			{
				oleDBConnection=this.CreateConnection();
				OleDbCommand myCommand=oleDBConnection.CreateCommand();
			
				myCommand.CommandText=cmdText;
			
				oleDBConnection.Open();
				// ExecuteNonQuery gives the number of rows changed by an INSERT, UPDATE or DELETE
				// statement.
				resultValue=myCommand.ExecuteNonQuery();

				oleDBConnection.Close();
			}
			catch(Exception e)
			{
				if(oleDBConnection!=null)
					oleDBConnection.Close();

				throw e;
			}

			return resultValue;
		}

		/// <summary>
		/// 批量插入DataTable数据到指定的表中。
		/// </summary>
		/// <param name="dt">包含数据的DataTable。</param>
		/// <param name="tableName">批量导入时的表名</param>
		public void BatchExec(DataTable	dt,string tableName)
		{
			OleDbConnection oleDBConnection=this.CreateConnection();
			OleDbDataAdapter da=new OleDbDataAdapter(); 
			da.InsertCommand=new OleDbCommand();

			// The condition 0 = 1 matches no row, so the result carries only the table's column
			// schema, which is used below to filter dt.
			string cmdText="select * from "+tableName+" where 0 = 1";
			
			DataTable temp_dt=Query(cmdText).Tables[0];

			string insertFeild="",insertValue="";

			// Walks backwards so RemoveAt does not shift columns not yet checked; the caller's
			// DataTable loses every column the table lacks.
			for(int i=(dt.Columns.Count-1);i>=0;i--)
			{
				if(!temp_dt.Columns.Contains(dt.Columns[i].ColumnName))
				{
					dt.Columns.RemoveAt(i);
				}
			}

			// For columns Name and Age this builds "Name,Age" and "@Name,@Age".
			for (int i=0;i<dt.Columns.Count;i++)
			{
				if(insertFeild!="")
				{
					insertFeild+=",";
					insertValue+=",";
				}
				insertFeild+=dt.Columns[i].ColumnName;
				insertValue+="@"+dt.Columns[i].ColumnName;

				// Each parameter names its DataTable column as source, so the adapter copies that
				// column's value from each row; strings go as VarChar of size 25000, DateTime as
				// Date, and other types such as Int32 reach the Decimal branch.
				if(dt.Columns[i].DataType.ToString()=="System.String")
				{
					da.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.VarChar,25000, dt.Columns[i].ColumnName));
				}
				else if(dt.Columns[i].DataType.ToString()=="System.DateTime")
				{
					da.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.Date,50, dt.Columns[i].ColumnName));
				}
				else if(dt.Columns[i].DataType.ToString()=="System.Integer")
				{
					da.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.VarChar,50, dt.Columns[i].ColumnName));	
				}
				else
				{
					da.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.Decimal,50, dt.Columns[i].ColumnName));	
				}
			}

			da.InsertCommand.CommandText="insert into "+tableName+"("+insertFeild+") values("+insertValue+")";
			da.InsertCommand.Connection=oleDBConnection;
			// Rows that fail get a RowError and the remaining rows are still sent instead of
			// Update throwing.
			da.ContinueUpdateOnError=true;
			// Update runs the insert command for each row in the Added state; rows already
			// Unchanged are not inserted.
			da.Update(dt);
			oleDBConnection.Close();
		}

		/// <summary>
		/// 批量更新DataTable数据到指定的表中。
		/// </summary>
		/// <param name="dt">包含数据的DataTable。</param>
		/// <param name="cmdText">批量导入时的表名</param>
		public void BatchUpdateExec(DataTable	dt,string cmdText)
		{
			OleDbConnection oleDBConnection=this.CreateConnection();
			OleDbDataAdapter da=new OleDbDataAdapter(); 
			da.UpdateCommand=new OleDbCommand();
			// Keeps a lowercased copy of the original statement, since cmdText loses its [column]
			// marks in the loop and the sort below needs their positions.
			string markText=cmdText.ToLower();

			for (int i=0;i<dt.Columns.Count;i++)
			{
				// Both sides are lowercased, so a mark like [NAME] matches column Name.
				if(cmdText.ToLower().IndexOf("["+dt.Columns[i].ColumnName.ToLower()+"]")!=-1)
				{
					if(dt.Columns[i].DataType.ToString()=="System.String")
					{
						da.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.VarChar,25000, dt.Columns[i].ColumnName));
					}
					else if(dt.Columns[i].DataType.ToString()=="System.DateTime")
					{
						da.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.Date,50, dt.Columns[i].ColumnName));
					}
					else if(dt.Columns[i].DataType.ToString()=="System.Integer")
					{
						da.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.VarChar,50, dt.Columns[i].ColumnName));}
					else
					{
						da.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@"+dt.Columns[i].ColumnName, System.Data.OleDb.OleDbType.Decimal,50, dt.Columns[i].ColumnName));}					
					// Replaces every occurrence of the mark, in any case, with @ and the column
					// name as spelled in dt.
					cmdText=cmdText.Replace("["+dt.Columns[i].ColumnName+"]","@"+dt.Columns[i].ColumnName,StringComparison.OrdinalIgnoreCase);
				}
			}

			//OLE DB按位置绑定参数，参数须按各列标记在语句中出现的先后排列。
			OleDbParameter[] parameters=new OleDbParameter[da.UpdateCommand.Parameters.Count];
			da.UpdateCommand.Parameters.CopyTo(parameters,0);
			// Orders parameters by where each mark first appears: for "update T set [Name]=...
			// where [ID]=..." with columns ID then Name, the order becomes Name, ID. A column
			// marked twice still has only one parameter.
			Array.Sort(parameters,(a,b)=>markText.IndexOf("["+a.SourceColumn.ToLower()+"]").CompareTo(markText.IndexOf("["+b.SourceColumn.ToLower()+"]")));
			da.UpdateCommand.Parameters.Clear();
			foreach(OleDbParameter parameter in parameters)
				da.UpdateCommand.Parameters.Add(parameter);

			da.UpdateCommand.CommandText=cmdText;
			da.UpdateCommand.Connection=oleDBConnection;
			da.ContinueUpdateOnError=true;
			// Update sends the update command for each row in the Modified state.
			da.Update(dt);
			oleDBConnection.Close();
		}

		/// <summary>
		/// 返回或设置数据库的用户名。
		/// </summary>
		public string UserID
		{
			get
			{
				return m_UserID;
			}
			set
			{
				m_UserID=value;
			}
		}

		/// <summary>
		/// 返回或设置数据库的密码。
		/// </summary>
		public string Password
		{
			get
			{
				return m_Password;
			}
			set
			{
				m_Password=value;
			}
		}

		/// <summary>
		/// 返回或设置数据库名。
		/// </summary>
		public string DBName
		{
			get
			{
				return m_DBName;
			}
			set
			{
				m_DBName=value;
			}
		}

		/// <summary>
		/// 返回或设置数据库的路径。
		/// </summary>
		public string DBPath
		{
			get
			{
				return m_DBPath;
			}
			set
			{
				m_DBPath=value;
			}
		}

		/// <summary>
		/// 执行SQL存储过程。
		/// </summary>
		/// <param name="strProcName">执行SQL存储过程名字。</param>
		/// <param name="paramNameValue">值为提升的参数值（参数名称，值）对。</param>
		/// <returns>包含了ReturnValue等对应类型对象。</returns>
		public ProcedureReturnValue ExecProcedure(string strProcName, System.Collections.Specialized.NameValueCollection paramNameValue)
		{
			return null;
		}

		/// <summary>
		/// 执行SQL存储过程。
		/// </summary>
		/// <param name="strProcName">执行SQL存储过程名字。</param>
		/// <param name="paramNameValue">值为提升的参数值（参数名称，值）对。</param>
		/// <returns>返回结果集。</returns>
		public DataSet QueryProcedure(string strProcName, System.Collections.Specialized.NameValueCollection paramNameValue)
		{
			return null;
		}

		#endregion

		#region 私有函数
		/// <summary>
		/// 创建ACCESS连接字符串。
		/// </summary>
		private void CreateConnetionString()
		{
			this.m_DBConnString="Provider = Microsoft.Jet.OLEDB.4.0;";
			// DBPath and DBName are joined with a backslash, so D:\db and app.mdb give Data Source
			// = D:\db\app.mdb.
			this.m_DBConnString+="Data Source = "+this.m_DBPath+"\\"+this.m_DBName+";";
			if(this.m_UserID!="")
				this.m_DBConnString+="User ID = "+this.m_UserID+";";
			if(this.m_Password!="")
				this.m_DBConnString+="Database Password ="+this.m_Password;
		}

		/// <summary>
		/// 初始化OLE数据库连接。
		/// </summary>
		/// <returns>返回OLEDB数据库连接。</returns>
		private OleDbConnection CreateConnection()
		{
			// Called by every data method, so each gets a fresh connection built from the current
			// property values.
			this.CreateConnetionString();
			return new OleDbConnection(this.m_DBConnString);
		}


		#endregion
	}
}
