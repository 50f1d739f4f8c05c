using System;
using System.Data;
using System.Collections.Specialized;
namespace RenveRix.DB
{
    /// <summary>
    /// 所有数据库进行数据库操作的都所须继承本基础类
    /// </summary>
    public interface IDBOperator
    {
        /// <summary>
        /// 执行T-SQL语句，形成数据集合
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        DataSet Query(String cmdText);
        /// <summary>
        /// 执行T-SQL语句,返回受影响的行数
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns>受影响的行数</returns>
        int Exec(String cmdText);
        /// <summary>
        /// 批量导入数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tableName"></param>
        void BatchExec(DataTable dt, string tableName);
        /// <summary>
        /// 批量更新数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="cmdText"></param>
        void BatchUpdateExec(DataTable dt, string cmdText);
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <returns></returns>
        ProcedureReturnValue ExecProcedure(string strProcName, NameValueCollection paramNameValue);
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="paramNameValue"></param>
        /// <returns></returns>
        DataSet QueryProcedure(string strProcName, NameValueCollection paramNameValue);
    }
}
