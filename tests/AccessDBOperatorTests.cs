using System;
using System.Data;
using System.IO;
using Xunit;

namespace RenveRix.DB.Tests
{
    public class AccessDBOperatorTests
    {
        private readonly AccessDBOperator db = new AccessDBOperator();

        public AccessDBOperatorTests()
        {
            db.DBPath = Directory.CreateTempSubdirectory("renverix").FullName;
            db.DBName = "access.mdb";
            db.Exec("create table access_ops (id int primary key, name varchar(50))");
        }

        [Fact]
        public void QueryReadsWhatExecWrote()
        {
            Db.QueryReadsWhatExecWrote(db, "access_ops");
        }

        [Fact]
        public void BatchInsertDropsUnknownColumnsAndBatchUpdateWritesMarkedColumns()
        {
            DataTable rows = new DataTable();
            rows.Columns.Add("id", typeof(int));
            rows.Columns.Add("name", typeof(string));
            rows.Columns.Add("extra", typeof(string));
            rows.Rows.Add(1, "a", "x");
            rows.Rows.Add(2, "b", "y");

            db.BatchExec(rows, "access_ops");
            Assert.False(rows.Columns.Contains("extra"));
            DataTable saved = db.Query("select id, name from access_ops order by id").Tables[0];
            Assert.Equal(2, saved.Rows.Count);
            Assert.Equal("b", saved.Rows[1]["name"]);

            rows.Rows[1]["name"] = "bb";
            db.BatchUpdateExec(rows, "update access_ops set name = [name] where id = [id]");
            saved = db.Query("select id, name from access_ops order by id").Tables[0];
            Assert.Equal("a", saved.Rows[0]["name"]);
            Assert.Equal("bb", saved.Rows[1]["name"]);
        }
    }
}
