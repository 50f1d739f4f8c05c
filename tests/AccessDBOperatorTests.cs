/*
 * Runs the shared Exec/Query and batch checks from Db against an AccessDBOperator whose database
 * file sits in a temporary folder.
 */
using System.IO;
using Xunit;

namespace RenveRix.DB.Tests
{
    public class AccessDBOperatorTests
    {
        private readonly AccessDBOperator db = new AccessDBOperator();

        public AccessDBOperatorTests()
        {
            // Each test gets a fresh folder because xUnit builds a new instance per test, so the
            // create table below never meets an old table.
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
            Db.BatchInsertThenUpdate(db, "access_ops");
        }
    }
}
