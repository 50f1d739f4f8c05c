using System;
using System.Collections.Specialized;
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
        public void ProceduresReturnTheirResultSetAndOutputs()
        {
            db.Exec("drop procedure if exists ms_proc");
            db.Exec("create procedure ms_proc(in pname varchar(50), out on_Ret bigint, out ov_Message varchar(200)) "
                + "begin select concat('hello ', pname) as greeting; set on_Ret = 7; set ov_Message = 'done'; end");
            db.Exec("drop procedure if exists ms_query");
            db.Exec("create procedure ms_query(in pname varchar(50)) begin select concat('hi ', pname) as greeting; end");
            NameValueCollection values = new NameValueCollection { { "@pname", "ann" } };

            ProcedureReturnValue result = db.ExecProcedure("ms_proc", values);
            Assert.Equal("7", result.returnValue);
            Assert.Equal("done", result.messgeText);
            Assert.Equal("hello ann", result.queryDS.Tables[0].Rows[0]["greeting"]);

            Assert.Equal("hi ann", db.QueryProcedure("ms_query", values).Tables[0].Rows[0]["greeting"]);
        }

        [Fact]
        public void MissingServerSettingsGiveItsErrorText()
        {
            SystemException e = Assert.Throws<SystemException>(() => new MsDBOperator().Exec("select 1"));
            Assert.Equal("访问连接的权限不对", e.Message);
        }
    }
}
