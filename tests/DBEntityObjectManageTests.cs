using System.Data;
using RenveRix.DB.Entity;
using Xunit;

namespace RenveRix.DB.Tests
{
    [DataTable("entity_ops")]
    public class Person
    {
        [DataField("id", true)]
        public string Id { get; set; }
        [DataField("name")]
        public string Name { get; set; }
        [DataField("score")]
        public double Score { get; set; }
    }

    public class DBEntityObjectManageTests
    {
        private readonly MySqlDBOperator db = Db.MySql();

        public DBEntityObjectManageTests()
        {
            db.Exec("drop table if exists entity_ops");
            db.Exec("create table entity_ops (id varchar(20) primary key, name varchar(50), score double)");
        }

        [Fact]
        public void ObjectsAreInsertedQueriedUpdatedAndDeleted()
        {
            DBEntityObjectManage manage = new DBEntityObjectManage(db, true);
            Assert.Equal(1, manage.InsertObject(new Person { Id = "1", Name = "O'Neil", Score = 2.5 }));
            Assert.Equal(1, manage.InsertObject(new Person { Id = "2", Name = "Bo", Score = 3 }));

            Person read = new Person { Id = "1" };
            Assert.True(manage.QueryObject(read));
            Assert.Equal("O'Neil", read.Name);
            Assert.Equal(2.5, read.Score);

            DataTable found = manage.Query(new Person { Name = "Bo" });
            Assert.Equal("2", ((DataRow)Assert.Single(found.Rows))["id"]);

            Assert.Equal(1, manage.UpdateObject(new Person { Id = "2", Name = "Al", Score = 4 }));
            Assert.Equal("Al", db.Query("select name from entity_ops where id = '2'").Tables[0].Rows[0]["name"]);

            Assert.Equal(1, manage.DeleteObject(new Person { Id = "1" }));
            Assert.False(manage.QueryObject(new Person { Id = "1" }));
        }

        [Fact]
        public void WithoutUpdateDBOnlyTheSqlIsBuilt()
        {
            DBEntityObjectManage manage = new DBEntityObjectManage(db, false);
            Assert.Equal(-1, manage.InsertObject(new Person { Id = "1", Name = "a", Score = 2.5 }));
            Assert.Equal("INSERT INTO entity_ops ( id,name,score )  VALUES  ( '1','a',2.5 )", manage.CmdText);
            Assert.Empty(db.Query("select * from entity_ops").Tables[0].Rows);
        }
    }
}
