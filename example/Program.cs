/*
 * Maps a Book class onto the example_books table through attributes, recreates that table on a
 * local MySQL server and inserts two books through DBEntityObjectManage. It then reads each book
 * back: the ids come from a plain query, and QueryObject fills the other fields of a Book that
 * holds only its id.
 */
using System;
using System.Data;
using RenveRix.DB;
using RenveRix.DB.Entity;

namespace Example
{
    [DataTable("example_books")]
    public class Book
    {
        [DataField("id", true)]
        public string Id { get; set; }
        [DataField("title")]
        public string Title { get; set; }
        [DataField("price")]
        public double Price { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            MySqlDBOperator db = new MySqlDBOperator { ServerName = "localhost", DBName = "renverix", UserID = "renverix", Password = "renverix" };
            db.Exec("drop table if exists example_books");
            db.Exec("create table example_books (id varchar(20) primary key, title varchar(100), price double)");

            // The true argument makes the manager run the SQL it builds rather than only building
            // it.
            DBEntityObjectManage manage = new DBEntityObjectManage(db, true);
            manage.InsertObject(new Book { Id = Util.GetPrimaryKey(1), Title = "SQL in Ten Minutes", Price = 19.5 });
            manage.InsertObject(new Book { Id = Util.GetPrimaryKey(2), Title = "Data Access Patterns", Price = 42 });

            // Rows come back sorted by id, and QueryObject looks each one up by its key field to
            // fill Title and Price.
            foreach (DataRow row in db.Query("select id from example_books order by id").Tables[0].Rows)
            {
                Book book = new Book { Id = (string)row["id"] };
                manage.QueryObject(book);
                Console.WriteLine(book.Id + ": " + book.Title + ", " + book.Price);
            }
        }
    }
}
