/*
 * Exercises DBEntityObjectManage on the entity_ops table, mapped through the attributed Person
 * class. One test walks through insert, query, filtered query, update and delete. One shows that
 * objects without an id change nothing, and one shows that with execution off only CmdText is
 * produced.
 */
using System;
using System.Data;
using RenveRix.DB.Entity;
using Xunit;

namespace RenveRix.DB.Tests
{
    /// <summary>
    /// The id field, marked with true, is what QueryObject, UpdateObject and DeleteObject find a
    /// row by; the tests below fail or return -1 when it is empty.
    /// </summary>
    [DataTable("entity_ops")]
    public class Person
    {
        [DataField("id", true)]
        public string Id { get; set; }
        [DataField("name")]
        public string Name { get; set; }
        [DataField("score")]
        public double Score { get; set; }
        [DataField("age")]
        public int Age { get; set; }
        [DataField("born")]
        public DateTime Born { get; set; }
    }

    public class DBEntityObjectManageTests
    {
        private readonly MySqlDBOperator db = Db.MySql();

        /// <summary>
        /// The table is dropped and recreated before every test, so no rows carry over from one
        /// test to the next.
        /// </summary>
        public DBEntityObjectManageTests()
        {
            db.Exec("drop table if exists entity_ops");
            db.Exec("create table entity_ops (id varchar(20) primary key, name varchar(50), score double, age int, born datetime)");
        }

        [Fact]
        public void ObjectsAreInsertedQueriedUpdatedAndDeleted()
        {
            DBEntityObjectManage manage = new DBEntityObjectManage(db, true);
            Assert.Equal(1, manage.InsertObject(new Person { Id = "1", Name = "O'Neil", Score = 2.5, Born = new DateTime(2020, 5, 6, 7, 8, 9) }));
            Assert.Equal(1, manage.InsertObject(new Person { Id = "2", Name = "Bo", Score = 3 }));

            Person read = new Person { Id = "1" };
            Assert.True(manage.QueryObject(read));
            Assert.Equal("O'Neil", read.Name);
            Assert.Equal(2.5, read.Score);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), read.Born);
            // A row that holds only its id, with every other column null, must still be readable
            // by QueryObject.
            db.Exec("insert into entity_ops (id) values ('3')");
            Assert.True(manage.QueryObject(new Person { Id = "3" }));

            // Only row 2 matches, although this Person's Score is 0 and row 2 holds 3, so zero
            // numbers are not used as conditions.
            DataTable found = manage.Query(new Person { Name = "Bo" });
            Assert.Equal("2", ((DataRow)Assert.Single(found.Rows))["id"]);

            Assert.Equal(1, manage.UpdateObject(new Person { Id = "2", Name = "Al", Score = 4 }));
            Assert.Equal("Al", db.Query("select name from entity_ops where id = '2'").Tables[0].Rows[0]["name"]);

            Assert.Equal(1, manage.DeleteObject(new Person { Id = "1" }));
            Assert.False(manage.QueryObject(new Person { Id = "1" }));
        }

        [Fact]
        public void ObjectsWithoutKeyValueTouchNoRow()
        {
            DBEntityObjectManage manage = new DBEntityObjectManage(db, true);
            manage.InsertObject(new Person { Id = "1", Name = "a" });
            manage.InsertObject(new Person { Id = "2", Name = "b" });

            Assert.False(manage.QueryObject(new Person { Name = "b" }));
            // Without an id, UpdateObject and DeleteObject return -1, and the check below shows
            // both rows unchanged.
            Assert.Equal(-1, manage.UpdateObject(new Person { Name = "c" }));
            Assert.Equal(-1, manage.DeleteObject(new Person { Name = "a" }));
            DataTable rows = db.Query("select name from entity_ops order by id").Tables[0];
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("b", rows.Rows[1]["name"]);
        }

        [Fact]
        public void WithoutUpdateDBOnlyTheSqlIsBuilt()
        {
            DBEntityObjectManage manage = new DBEntityObjectManage(db, false);
            Assert.Equal(-1, manage.InsertObject(new Person { Id = "1", Name = "a", Score = 2.5 }));
            // Born is absent from the column list because it was left at its default, while the
            // unset Age is written as 0; numbers are bare and text is quoted.
            Assert.Equal("INSERT INTO entity_ops ( id,name,score,age )  VALUES  ( '1','a',2.5,0 )", manage.CmdText);
            Assert.Empty(db.Query("select * from entity_ops").Tables[0].Rows);
        }
    }
}
