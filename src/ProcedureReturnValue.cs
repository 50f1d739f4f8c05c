using System.Data;

namespace RenveRix.DB
{
	/// <summary>
	/// 存储过程执行后返回某一值类型以及必要的查询集合，所组成的返回结果集。
	/// </summary>
	public class ProcedureReturnValue
	{
		/// <summary>
		/// 存储过程返回值。
		/// </summary>
		public string returnValue="";
		/// <summary>
		/// 存储过程返回错误提示信息。
		/// </summary>
		public string messgeText="";
		/// <summary>
		/// 存储过程查询返回值。
		/// </summary>
		public DataSet queryDS=null;

		/// <summary>
		/// 初始化类的一个新实例，该类的主要目的是用来表示存储过程执行后返回的对象集合。
		/// </summary>
		/// <param name="returnValue">存储过程返回值。</param>
		/// <param name="messgeText">存储过程返回错误提示信息。</param>
		/// <param name="queryDS">存储过程执行后返回的数据集。</param>
		public ProcedureReturnValue(string returnValue,string messgeText,DataSet queryDS)
		{
			// All values are kept as strings: returnValue comes from @on_Ret, messgeText comes
			// from @ov_Message, and queryDS holds the result sets.
			this.returnValue=returnValue;
			this.messgeText=messgeText;
			this.queryDS=queryDS;
		}
	}
}
