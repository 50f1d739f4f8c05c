/*
 * Tags a property with the database column it maps to and whether that column is part of the key;
 * DBEntityObjectManage reads these by reflection to build filters, SET lists and key conditions.
 */
using System;

namespace RenveRix.DB.Entity
{
	/// <summary>
	/// 数据库字段属性类。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DataFieldAttribute:Attribute
	{
		private string m_ColumnName;
		private bool m_IsKeyField;
		/// <summary>
		/// 初始化类的一个新实例，设置数据库字段的名称。
		/// </summary>
		/// <param name="columnName">数据库字段的名称。</param>
		public DataFieldAttribute(string columnName)
		{
			this.m_ColumnName = columnName;
			// A column declared with only a name is not a key, so it goes into SET lists and never
			// into key conditions.
			this.m_IsKeyField = false;
		}
		/// <summary>
		/// 初始化类的一个新实例，设置数据库字段的名称以及数据库字段是否为主键的标志。
		/// </summary>
		/// <param name="columnName">数据库字段的名称。</param>
		/// <param name="isKeyField">数据库字段是否为主键的标志。</param>
		public DataFieldAttribute(string columnName,bool isKeyField)
		{
			this.m_ColumnName = columnName;
			this.m_IsKeyField = isKeyField;
		}

		/// <summary>
		/// 获取或设置数据库字段的名称。
		/// </summary>
		public string ColumnName
		{
			get
			{
				return this.m_ColumnName;
			}
			set
			{
				this.m_ColumnName = value;
			}
		}
		/// <summary>
		/// 获取或设置数据库字段是否为主键的标志。
		/// </summary>
		public bool IsKeyField
		{
			get
			{
				return this.m_IsKeyField;
			}
			set
			{
				this.m_IsKeyField = value;
			}
		}
	}
}
