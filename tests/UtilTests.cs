/*
 * Checks SQL literal quoting and primary key generation in Util.
 */
using System.Linq;
using Xunit;

namespace RenveRix.DB.Tests
{
    public class UtilTests
    {
        [Fact]
        public void FormatSqlParamterQuotesAndDoublesQuotes()
        {
            // The outer spaces are trimmed, the inner quote is doubled and the result is wrapped
            // in quotes.
            Assert.Equal("'O''Neil'", Util.FormatSqlParamter(" O'Neil "));
        }

        [Fact]
        public void GetPrimaryKeyDiffersByIndexAndFromCallToCall()
        {
            Assert.NotEqual(Util.GetPrimaryKey(1), Util.GetPrimaryKey(2));
            // All 1000 keys must differ, even between calls that use the same index.
            Assert.Equal(1000, Enumerable.Range(0, 1000).Select(i => Util.GetPrimaryKey(i % 2)).Distinct().Count());
        }
    }
}
