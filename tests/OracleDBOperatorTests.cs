/*
 * Runs the shared Db checks and a rollback-then-commit test against OracleDBOperator, recreating
 * oracle_ops before each test; its DataSource is a host:port/database string.
 */
using Xunit;

namespace RenveRix.DB.Tests
{
    public class OracleDBOperatorTests
    {
        private readonly OracleDBOperator db = Db.Oracle();

        public OracleDBOperatorTests()
        {
            db.Exec("drop table if exists oracle_ops");
            db.Exec("create table oracle_ops (id int primary key, name varchar(50))");
        }

        [Fact]
        public void QueryReadsWhatExecWrote()
        {
            Db.QueryReadsWhatExecWrote(db, "oracle_ops");
        }

        [Fact]
        public void BatchInsertDropsUnknownColumnsAndBatchUpdateWritesMarkedColumns()
        {
            Db.BatchInsertThenUpdate(db, "oracle_ops");
        }

        [Fact]
        public void ProceduresReturnTheirResultSetAndOutputs()
        {
            // Unlike in the Ms and MySql operator tests, the procedure input is named here without
            // a leading @.
            Db.ProceduresReturnTheirResultSetAndOutputs(db, "oracle_proc", "pname");
        }

        [Fact]
        public void RollbackLeavesNothingAndCommitKeepsTheRow()
        {
            db.BeginTranscation();
            // Exec returns 1 affected row even inside the open transaction, and Rollback must then
            // leave the table empty.
            Assert.Equal(1, db.Exec("insert into oracle_ops values (1, 'a')"));
            db.Rollback();
            Assert.Empty(db.Query("select * from oracle_ops").Tables[0].Rows);

            db.BeginTranscation();
            Assert.Equal(1, db.Exec("insert into oracle_ops values (1, 'a')"));
            db.Commit();
            Assert.Single(db.Query("select * from oracle_ops").Tables[0].Rows);
        }
    }
}
