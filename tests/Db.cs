using System.Data;
using Xunit;

namespace RenveRix.DB.Tests
{
    /// <summary>Operators pointed at the MariaDB database that start-mariadb.sh sets up.</summary>
    internal static class Db
    {
        public static MySqlDBOperator MySql() =>
            new MySqlDBOperator { ServerName = "localhost", DBName = "renverix", UserID = "renverix", Password = "renverix" };

        public static MsDBOperator Ms() =>
            new MsDBOperator { ServerName = "localhost", DBName = "renverix", UserID = "renverix", Password = "renverix" };

        public static OracleDBOperator Oracle() =>
            new OracleDBOperator { DataSource = "localhost:3306/renverix", UserID = "renverix", Password = "renverix" };

        /// <summary>Exec writes two rows into a table (id, name) and Query reads them back.</summary>
        public static void QueryReadsWhatExecWrote(IDBOperator db, string table)
        {
            Assert.Equal(2, db.Exec("insert into " + table + " values (1, 'a'), (2, 'b')"));
            DataTable read = db.Query("select name from " + table + " order by id").Tables[0];
            Assert.Equal("a", read.Rows[0]["name"]);
            Assert.Equal("b", read.Rows[1]["name"]);
        }
    }
}
