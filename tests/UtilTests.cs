using Xunit;

namespace RenveRix.DB.Tests
{
    public class UtilTests
    {
        [Fact]
        public void FormatSqlParamterQuotesAndDoublesQuotes()
        {
            Assert.Equal("'O''Neil'", Util.FormatSqlParamter(" O'Neil "));
        }

        [Fact]
        public void GetPrimaryKeyDiffersByIndex()
        {
            Assert.NotEqual(Util.GetPrimaryKey(1), Util.GetPrimaryKey(2));
        }
    }
}
