/*
 * Turns entity objects into single-table SQL by reflection: the class's DataTableAttribute
 * supplies the table name, and each property tagged with DataFieldAttribute supplies a column
 * name, key flag and value. GetColumnNameAndValue collects these and leaves out null values,
 * DateTime.MinValue and a double zero; Query, QueryObject, InsertObject, UpdateObject and
 * DeleteObject then build literal SQL text from that list. Each statement is stored in CmdText and
 * sent to the IDBOperator only when the update flag is set and an operator is present.
 * QueryObject, UpdateObject and DeleteObject filter on key columns only, and QueryObject copies
 * the first matching row back into the object.
 */
using System;
using System.Reflection;
using System.Data;
using System.Text;
using System.Collections;

namespace RenveRix.DB.Entity
{
	/// <summary>
	/// 数据库实体对象操作类，负责对象保存，更新，删除。
	/// </summary>
	public class DBEntityObjectManage
	{
		#region 成员变量
		/// <summary>
		/// One tagged property with a non-null value that GetColumnNameAndValue kept: its column
		/// name, boxed value and key flag.
		/// </summary>
		internal struct ColumnValue
		{
			public string ColumnName;
			public object ValueObject;
			public bool IsKeyField;
		}

		private string m_CmdText;
		/// <summary>
		/// When false, or when no operator is set, each method still builds the statement and
		/// stores it in CmdText but does not run it, returning null, false or -1.
		/// </summary>
		private bool m_UpdateDB;
		private IDBOperator m_DbOperator;


		#endregion

		#region 构造函数
		/// <summary>
		/// 初始化类的一个新实例，根据指定的数据库操作对象，以及数据库更新标志初始化数据库更新操作。
		/// </summary>
		/// <param name="nowDbOperator">用于操作数据库的数据库操作器IDBOperator的对象。</param>
		/// <param name="updateDB">是否更新数据库的标志，真为是，否则为否。</param>
		public DBEntityObjectManage(IDBOperator nowDbOperator,bool updateDB)
		{
			m_DbOperator=nowDbOperator;
			m_UpdateDB=updateDB;
		}
		#endregion

		#region 成员属性

		/// <summary>
		/// 获取最近执行的SQL语句。
		/// </summary>
		public string CmdText
		{
			get
			{
				return m_CmdText;
			}
			set
			{
				m_CmdText=value;
			}
		}
		#endregion

		#region 成员函数
		/// <summary>
		/// 设置数据库操作器。
		/// </summary>
		/// <param name="nowDbOperator">一个数据库操作器。</param>
		public void SetDbOperator(IDBOperator nowDbOperator)
		{
			m_DbOperator=nowDbOperator;
		}

		/// <summary>
		/// 根据设置的对象查询表。
		/// </summary>
		/// <param name="entityObject">一个定义了数据库表(Table)的dll对象或一个对象数组。</param>
		/// <returns>查询到的DataTable对象。</returns>
		public DataTable Query(object entityObject)
		{
			#region 查询出符合条件的数据
			StringBuilder cmdText=new StringBuilder();
			ArrayList columnList=GetColumnNameAndValue(entityObject);

			if (columnList!=null && columnList.Count>0)
			{
				// The always-true seed lets each filter be appended with " and "; with no usable
				// values the query selects the whole table.
				string valueCondition=" 0 = 0 ";
				int listCount=columnList.Count;

				for (int i=0;i<listCount;i++)
				{
					ColumnValue nowColumn=(ColumnValue)columnList[i];
					// Every collected column becomes an equality filter; values pass through
					// ToString and then Util.FormatSqlParamter.
					if(nowColumn.ValueObject!=null)
						valueCondition+=" and "+nowColumn.ColumnName+" = "+Util.FormatSqlParamter(nowColumn.ValueObject.ToString());
				}

				cmdText.Append("select  ");
				cmdText.Append(" * ");
				cmdText.Append(" from ");
				cmdText.Append(GetTableName(entityObject));
				cmdText.Append(" where ");
				cmdText.Append(valueCondition);

				m_CmdText=cmdText.ToString();

				if(m_UpdateDB && m_DbOperator!=null)
				{
					return m_DbOperator.Query(m_CmdText).Tables[0];
				}
				else
				{
					return null;
				}
			}
			else
			{
				// An entity with no tagged property holding a usable value yields null without
				// touching the database.
				return null;
			}
			#endregion
		}

		/// <summary>
		/// 根据对象的主键查询数据库，并用查询到的记录填充该对象。
		/// </summary>
		/// <param name="entityObject">一个要填充的对象。</param>
		/// <returns>查询到记录返回真；否则返回假。</returns>
		public bool QueryObject(object entityObject)
		{
			#region 查询出符合条件的数据
			StringBuilder cmdText=new StringBuilder();
			ArrayList columnList=GetColumnNameAndValue(entityObject);

			if (columnList!=null && columnList.Count>0)
			{
				string valueCondition=" 0 = 0 ";
				int listCount=columnList.Count;

				for (int i=0;i<listCount;i++)
				{
					ColumnValue nowColumn=(ColumnValue)columnList[i];
					// Only key columns filter, so a record is found by its key alone.
					if(nowColumn.IsKeyField && nowColumn.ValueObject!=null)
						valueCondition+=" and "+nowColumn.ColumnName+" = "+Util.FormatSqlParamter(nowColumn.ValueObject.ToString());
				}

				cmdText.Append("select  ");
				cmdText.Append(" * ");
				cmdText.Append(" from ");
				cmdText.Append(GetTableName(entityObject));
				cmdText.Append(" where ");
				cmdText.Append(valueCondition);

				m_CmdText=cmdText.ToString();

				// Comparing with the untouched seed detects that no key value was added, so an
				// entity without a key never reads the whole table.
				if(m_UpdateDB && m_DbOperator!=null && valueCondition!=" 0 = 0 ")
				{
					DataSet queryResult=m_DbOperator.Query(m_CmdText);
					if(queryResult.Tables[0].Rows.Count>0)
					{
						//根据属性类型赋给实实体对象值
						PropertyInfo[] propertyInfos=entityObject.GetType().GetProperties();
						for(int i=0;i<propertyInfos.Length;i++)
						{
							DataFieldAttribute dataField=(DataFieldAttribute)this.GetCustomAttribute(propertyInfos[i],typeof(DataFieldAttribute));
							if(dataField!=null)
							{
								// DBNull leaves the property as it was; the row must contain each
								// tagged column name, since the row indexer throws for a missing
								// column.
								if(queryResult.Tables[0].Rows[0][dataField.ColumnName]!=DBNull.Value)
								{
									string valueString=queryResult.Tables[0].Rows[0][dataField.ColumnName].ToString();
									if(propertyInfos[i].PropertyType==typeof(string))
									{
										propertyInfos[i].SetValue(entityObject,valueString,null);
									}
									else if(propertyInfos[i].PropertyType==typeof(int))
									{
										propertyInfos[i].SetValue(entityObject,int.Parse(valueString),null);
									}
									else
									{
										try
										{
											// Other types go through GetObject; any conversion
											// failure is swallowed and that property keeps its old
											// value.
											propertyInfos[i].SetValue(entityObject,GetObject(propertyInfos[i],valueString),null);
										}
										catch
										{}
									}
								}
							}
						}
						
						return true;
					}
					else
					{
						entityObject=null;
						// No matching row returns false and leaves the caller's object unchanged.
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			#endregion
		}

		/// <summary>
		/// 根据一个对象，向相应的数据中插入记录。
		/// </summary>
		/// <param name="entityObject">定义了数据库中表(Table)的dll对象。</param>
		/// <returns>返回-1为插入失败；否则为成功。</returns>
		public int InsertObject(object entityObject)
		{
			#region 添加数据
			// Stays -1 when nothing is collected or the statement is not run.
			int insertResult=-1;
			StringBuilder cmdText=new StringBuilder();
			string fieldsList,valuesList,tableName;

			tableName=GetTableName(entityObject);
			ArrayList columnList=GetColumnNameAndValue(entityObject);

			if (columnList!=null && columnList.Count>0)
			{
				fieldsList="";
				valuesList="";
				for(int i=0;i<columnList.Count;i++)
				{
					ColumnValue nowColumn=(ColumnValue)columnList[i];

					fieldsList+=nowColumn.ColumnName;
					valuesList+=PatchQuote(nowColumn.ValueObject);

					// Commas go only between items, so columns Name and Age with values Li and 3
					// give ( Name,Age ) and ( 'Li',3 ).
					if(i!=columnList.Count-1)
					{
						fieldsList+=",";
						valuesList+=",";
					}

				}

				cmdText.Append( "INSERT INTO " + tableName);
				cmdText.Append(" ( " + fieldsList + " ) ");
				cmdText.Append(" VALUES ");
				cmdText.Append(" ( " + valuesList + " )" );

				m_CmdText=cmdText.ToString();

				if(m_UpdateDB && m_DbOperator!=null)
				{
					insertResult=m_DbOperator.Exec(m_CmdText);
				}
			}

			return insertResult;
			#endregion
		}

		/// <summary>
		/// 根据一个对象，向相应的数据中更新记录。
		/// </summary>
		/// <param name="entityObject">定义了数据库中表(Table)的dll对象。</param>
		/// <returns>返回0表示没有任何更新；-1为更新失败；否则为成功。</returns>
		public int UpdateObject(object entityObject)
		{
			#region 更新数据
			int updateResult=-1;
			StringBuilder cmdText=new StringBuilder();
			string tableName,setList,keyCondition;
			
			tableName=GetTableName(entityObject);
			ArrayList columnList=GetColumnNameAndValue(entityObject);

			if (columnList!=null && columnList.Count>0)
			{
				keyCondition=" 0 = 0 ";
				setList="";
				for(int i=0;i<columnList.Count;i++)
				{
					ColumnValue nowColumn=(ColumnValue)columnList[i];
					// Non-key columns go into SET and key columns into WHERE: key ID 5 and Name Li
					// give UPDATE T SET Name='Li' WHERE  0 = 0  AND ID = 5.
					if(!nowColumn.IsKeyField)
					{
						if(setList!="")
						{
							setList+=",";
						}
						setList=setList+nowColumn.ColumnName+"="+PatchQuote(nowColumn.ValueObject);
					}
					else
					{
						keyCondition+=" AND "+nowColumn.ColumnName+" = "+PatchQuote(nowColumn.ValueObject);
					}

				}

				cmdText.Append( "UPDATE " + tableName );
				cmdText.Append( " SET " );
				cmdText.Append( setList );
				cmdText.Append( " WHERE " + keyCondition);

				m_CmdText=cmdText.ToString();

				// Without a key value the WHERE clause would match every row, so the statement is
				// then built but not run.
				if(m_UpdateDB && m_DbOperator!=null && keyCondition!=" 0 = 0 ")
				{
					updateResult=m_DbOperator.Exec(m_CmdText);
				}
			}

			return updateResult;
			#endregion
		}

		/// <summary>
		/// 根据一个对象，向相应的数据中删除记录。
		/// </summary>
		/// <param name="entityObject">定义了数据库中表(Table)的dll对象。</param>
		/// <returns>返回-1为删除失败；否则为成功。</returns>
		public int DeleteObject(object entityObject)
		{
			#region 删除数据
			int deleteResult=-1;
			StringBuilder cmdText=new StringBuilder();
			string tableName,deleteCondition;
			
			tableName=GetTableName(entityObject);
			ArrayList columnList=GetColumnNameAndValue(entityObject);

			if (columnList!=null && columnList.Count>0)
			{
				// This seed has no inner spaces, unlike the other methods, and the guard below
				// must compare with the same literal.
				deleteCondition=" 0=0 ";

				for(int i=0;i<columnList.Count;i++)
				{
					ColumnValue nowColumn=(ColumnValue)columnList[i];
					if(nowColumn.IsKeyField)
					{
						deleteCondition+=" AND "+nowColumn.ColumnName+" = "+PatchQuote(nowColumn.ValueObject);
					}
				}

				cmdText.Append( "DELETE FROM " + tableName );
				cmdText.Append( " WHERE " + deleteCondition);

				m_CmdText=cmdText.ToString();

				// Runs only when a key value was added, so an entity without a key never issues a
				// DELETE for the whole table.
				if(m_UpdateDB && m_DbOperator!=null && deleteCondition!=" 0=0 ")
				{
					deleteResult=m_DbOperator.Exec(m_CmdText);
				}
			}

			return deleteResult;
			#endregion
		}

		/// <summary>
		/// 获取数据库实体对象操作类中定义的数据表表明。
		/// </summary>
		/// <param name="entityObject">数据实体对象。</param>
		/// <returns>返回相应的数据表名称。</returns>
		private string GetTableName(object entityObject)
		{
			#region 得到表名
			string tableName="";

			// Reads only attributes declared on the type itself, not inherited ones, and needs the
			// exact DataTableAttribute type; without one the name is empty.
			object[] customAttributeList=entityObject.GetType().GetCustomAttributes(false);
			for(int i=0;i<customAttributeList.Length;i++)
			{
				if(customAttributeList[i].GetType().Equals(typeof(DataTableAttribute)))
				{
					tableName=((DataTableAttribute)customAttributeList[i]).TableName;
					break;
				}
			}

			return tableName;
			#endregion
		}

		/// <summary>
		/// 获取对象个属性对应数据库表中字段和该字段相应的值。
		/// </summary>
		/// <param name="entityObject">一个对象。</param>
		/// <returns>返回一个相应的结构。结构定义了字段和值。</returns>
		private ArrayList GetColumnNameAndValue(object entityObject)
		{
			#region 获取列和对应的值
			ArrayList columnValueList=new ArrayList();

			// Only properties carrying DataFieldAttribute are mapped; a null value is left out
			// entirely.
			for(int i=0;i<entityObject.GetType().GetProperties().Length;i++)
			{
				DataFieldAttribute dataField=(DataFieldAttribute)this.GetCustomAttribute(entityObject.GetType().GetProperties()[i],typeof(DataFieldAttribute));
				if(dataField!=null)
				{
					ColumnValue nowColumn;
					object valueObject=entityObject.GetType().GetProperties()[i].GetValue(entityObject,null);
                    
					if(valueObject!=null)
					{
						if(valueObject.GetType().ToString()==typeof(System.DateTime).ToString())
						{
							// DateTime.MinValue counts as unset and is left out, so it is never
							// written or used as a filter.
							if(valueObject.ToString()==DateTime.MinValue.ToString())
							{
								continue;
							}
						}
						else if(valueObject.GetType().ToString()==typeof(System.Double).ToString())
						{
							// A double whose text is 0 counts as unset too, so zero cannot be
							// stored or matched through these methods.
							if(valueObject.ToString()=="0")
							{
								continue;
							}
						}

						nowColumn.ColumnName=dataField.ColumnName;
						nowColumn.ValueObject=valueObject;
						nowColumn.IsKeyField=dataField.IsKeyField;
						columnValueList.Add(nowColumn);
					}

				}
			}

			return columnValueList;
			#endregion
		}

		/// <summary>
		/// 获取对象某个属性中附加属性。
		/// </summary>
		/// <param name="propertyInfo">要获取属性的对象属性。</param>
		/// <param name="customAttributeType">要获取附加属性类型。</param>
		/// <returns>获取的附加属性。</returns>
		private object GetCustomAttribute(PropertyInfo propertyInfo,Type customAttributeType)
		{
			#region 获取属性
			// Returns the first attribute of exactly the given type, ignoring inherited attributes
			// and subclasses; null if none.
			object[] CustomAttributeList=propertyInfo.GetCustomAttributes(false);
			for(int j=0;j<CustomAttributeList.Length;j++)
			{
				if(CustomAttributeList[j].GetType().Equals(customAttributeType))
				{
					return CustomAttributeList[j];
				}
			}

			return null;
			#endregion
		}

		/// <summary>
		/// 转化相应的属性类型和数据。
		/// </summary>
		/// <param name="propertyInfo">对象属性。</param>
		/// <param name="objectValue">字符类型数据。</param>
		/// <returns>转化成属性类型的数据。</returns>
		private object GetObject(PropertyInfo propertyInfo,string objectValue)
		{
			if(propertyInfo.PropertyType.Equals(typeof(System.DateTime)))
			{
				// Empty text maps to DateTime.MinValue, the same value GetColumnNameAndValue
				// treats as unset.
				if(objectValue=="")
				{
					return System.DateTime.MinValue;
				}
				else
				{
					return System.Convert.ToDateTime(objectValue);
				}
			}
			else if(propertyInfo.PropertyType.Equals(typeof(int)))
			{
				return System.Convert.ToInt32(objectValue);
			}
			else if(propertyInfo.PropertyType.Equals(typeof(double)))
			{
				if(objectValue!=null && objectValue.Equals("")==false)
				{
					return System.Convert.ToDouble(objectValue);
                }
				else
				{
					return Convert.ToInt32(0);
				}
			}

			// Any other type goes through Convert.ChangeType, which throws for text it cannot
			// convert; QueryObject catches that.
			return System.Convert.ChangeType(objectValue,propertyInfo.PropertyType);
		}

		/// <summary>
		/// 根据不同类型添加引号。
		/// </summary>
		/// <param name="nowObject">要添加引号的对象。</param>
		/// <returns>返回添加引号的字符。</returns>
		private string PatchQuote(object nowObject)
		{
			string valueString;
			// Int32 and Double are written bare in invariant culture, so 2.5 stays 2.5 under any
			// locale; DateTime becomes a quoted yyyy-MM-dd HH:mm:ss literal; anything else, such
			// as bool or decimal, is quoted from ToString, so true becomes 'True'.
			if(nowObject.GetType().ToString()=="System.Int32" || nowObject.GetType().ToString()=="System.Double")
			{
				valueString=System.Convert.ToString(nowObject,System.Globalization.CultureInfo.InvariantCulture);
			}
			else if(nowObject.GetType().ToString()=="System.DateTime")
			{
				valueString="'"+((DateTime)nowObject).ToString("yyyy-MM-dd HH:mm:ss")+"'";
			}
			else
			{
				valueString="'"+FormatSql(nowObject.ToString())+"'";
			}

			return valueString;
		}

		/// <summary>
		/// 格式化SQL语句字符。
		/// </summary>
		/// <param name="cmdText">将要格式化的SQL语句或字符。</param>
		/// <returns>返回被格式化的字符，若被格式化的Sql语句为空或为空白符，则返回空串。</returns>
		private string FormatSql(string cmdText)
		{
			// Doubles single quotes and trims, so O'Neil becomes O''Neil; null or whitespace-only
			// text becomes an empty string.
			if(cmdText!=null && !cmdText.Trim().Equals(""))
				return cmdText.Replace("'","''").Trim();
			else
				return "";
		}
		#endregion
	}
}
