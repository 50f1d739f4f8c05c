using System;

namespace RenveRix.DB.Entity
{
	/// <summary>
	/// 数据库表属性类，定义数据库中表(Table)的名称。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataTableAttribute : Attribute
	{
		private string m_TableName;

		/// <summary>
		/// 初始化类的一个新实例，设置数据库表的名称。
		/// </summary>
		/// <param name="tableName">数据库表的名称。</param>
		public DataTableAttribute(string tableName)
		{
			// The name is placed verbatim into the generated statements. A class without this
			// attribute gets an empty table name.
			this.m_TableName = tableName;
		}

		/// <summary>
		/// 返回或设置数据库表的名称。
		/// </summary>
		public string TableName
		{
			get
			{
				return this.m_TableName;
			}
			set
			{
				this.m_TableName = value;
			}
		}
	}
}
