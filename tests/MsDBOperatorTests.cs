/*
 * Runs the shared Db checks for Exec/Query, batch insert and update, and stored procedures against
 * an MsDBOperator, recreating ms_ops before each test. Procedure inputs are named with a leading
 * @.
 */
using System;
using Xunit;

namespace RenveRix.DB.Tests
{
    public class MsDBOperatorTests
    {
        private readonly MsDBOperator db = Db.Ms();

        public MsDBOperatorTests()
        {
            db.Exec("drop table if exists ms_ops");
            db.Exec("create table ms_ops (id int primary key, name varchar(50))");
        }

        [Fact]
        public void QueryReadsWhatExecWrote()
        {
            Db.QueryReadsWhatExecWrote(db, "ms_ops");
        }

        [Fact]
        public void BatchInsertDropsUnknownColumnsAndBatchUpdateWritesMarkedColumns()
        {
            Db.BatchInsertThenUpdate(db, "ms_ops");
        }

        [Fact]
        public void ProceduresReturnTheirResultSetAndOutputs()
        {
            Db.ProceduresReturnTheirResultSetAndOutputs(db, "ms_proc", "@pname");
        }

        [Fact]
        public void MissingServerSettingsGiveItsErrorText()
        {
            // An operator with no server, database or login set fails on its first Exec with a
            // SystemException carrying this fixed message.
            SystemException e = Assert.Throws<SystemException>(() => new MsDBOperator().Exec("select 1"));
            Assert.Equal("访问连接的权限不对", e.Message);
        }
    }
}
