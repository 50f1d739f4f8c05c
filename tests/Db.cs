using System.Collections.Specialized;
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
            Assert.ThrowsAny<System.Exception>(() => db.Exec("insert into " + table + " values (1, 'c')"));
        }

        /// <summary>
        /// BatchExec inserts a DataTable holding a date column and a column the table (id, name) lacks, then BatchUpdateExec
        /// writes its modified rows through a command with [column] marks; Query reads the rows back.
        /// </summary>
        public static void BatchInsertThenUpdate(IDBOperator db, string table)
        {
            db.Exec("alter table " + table + " add born datetime");
            DataTable rows = new DataTable();
            rows.Columns.Add("id", typeof(int));
            rows.Columns.Add("Name", typeof(string));
            rows.Columns.Add("extra", typeof(string));
            rows.Columns.Add("born", typeof(System.DateTime));
            rows.Rows.Add(1, "a", "x", new System.DateTime(2020, 5, 6));
            rows.Rows.Add(2, "b", "y", new System.DateTime(2021, 7, 8));

            db.BatchExec(rows, table);
            Assert.False(rows.Columns.Contains("extra"));
            DataTable saved = db.Query("select id, name, born from " + table + " order by id").Tables[0];
            Assert.Equal(2, saved.Rows.Count);
            Assert.Equal("b", saved.Rows[1]["name"]);
            Assert.Equal(new System.DateTime(2021, 7, 8), System.Convert.ToDateTime(saved.Rows[1]["born"]));

            rows.Rows[1]["Name"] = "bb";
            db.BatchUpdateExec(rows, "update " + table + " set name = [Name] where id = [id]");
            saved = db.Query("select id, name from " + table + " order by id").Tables[0];
            Assert.Equal("a", saved.Rows[0]["name"]);
            Assert.Equal("bb", saved.Rows[1]["name"]);
        }

        /// <summary>
        /// Creates two procedures with one input and a result set, the first also setting on_Ret and
        /// ov_Message, and runs the first with ExecProcedure and the second (MySQL can't call a procedure
        /// without its output parameters) with QueryProcedure; inputName is how callers name the input.
        /// </summary>
        public static void ProceduresReturnTheirResultSetAndOutputs(IDBOperator db, string procedure, string inputName)
        {
            db.Exec("drop procedure if exists " + procedure);
            db.Exec("create procedure " + procedure + "(in pname varchar(50), out on_Ret bigint, out ov_Message varchar(200)) "
                + "begin select concat('hello ', pname) as greeting; set on_Ret = 7; set ov_Message = 'done'; end");
            db.Exec("drop procedure if exists " + procedure + "_query");
            db.Exec("create procedure " + procedure + "_query(in pname varchar(50)) begin select concat('hi ', pname) as greeting; end");
            NameValueCollection values = new NameValueCollection { { inputName, "ann" } };

            ProcedureReturnValue result = db.ExecProcedure(procedure, values);
            Assert.Equal("7", result.returnValue);
            Assert.Equal("done", result.messgeText);
            Assert.Equal("hello ann", result.queryDS.Tables[0].Rows[0]["greeting"]);

            Assert.Equal("hi ann", db.QueryProcedure(procedure + "_query", values).Tables[0].Rows[0]["greeting"]);
        }
    }
}
