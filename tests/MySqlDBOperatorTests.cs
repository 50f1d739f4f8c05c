/*
 * Checks MySqlDBOperator on the mysql_ops table, which is recreated before each test: the shared
 * Exec/Query, batch and procedure checks from Db, plus explicit transactions.
 */
using System;
using Xunit;

namespace RenveRix.DB.Tests
{
    public class MySqlDBOperatorTests
    {
        private readonly MySqlDBOperator db = Db.MySql();

        public MySqlDBOperatorTests()
        {
            db.Exec("drop table if exists mysql_ops");
            db.Exec("create table mysql_ops (id int primary key, name varchar(50))");
        }

        [Fact]
        public void QueryReadsWhatExecWrote()
        {
            Db.QueryReadsWhatExecWrote(db, "mysql_ops");
        }

        [Fact]
        public void RollbackLeavesNothingAndCommitKeepsTheRow()
        {
            // Exec runs inside the open transaction, so Rollback must leave the table empty.
            db.BeginTranscation();
            db.Exec("insert into mysql_ops values (1, 'a')");
            db.Rollback();
            Assert.Empty(db.Query("select * from mysql_ops").Tables[0].Rows);

            // A second transaction after the rollback shows that the operator can begin again, and
            // Commit then keeps the row.
            db.BeginTranscation();
            db.Exec("insert into mysql_ops values (1, 'a')");
            db.Commit();
            Assert.Single(db.Query("select * from mysql_ops").Tables[0].Rows);
        }

        [Fact]
        public void BatchInsertDropsUnknownColumnsAndBatchUpdateWritesMarkedColumns()
        {
            Db.BatchInsertThenUpdate(db, "mysql_ops");
        }

        [Fact]
        public void ProceduresReturnTheirResultSetAndOutputs()
        {
            Db.ProceduresReturnTheirResultSetAndOutputs(db, "mysql_proc", "@pname");
        }

        [Fact]
        public void CommitWithoutTransactionGivesItsErrorText()
        {
            // Commit without BeginTranscation throws, and Assert.Throws demands exactly Exception
            // with this message, not a subclass.
            Exception e = Assert.Throws<Exception>(() => db.Commit());
            Assert.Equal("请先运行一个数据库事务，才可以进行事务提交操作！", e.Message);
        }
    }
}
