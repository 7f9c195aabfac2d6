/*
 * Checks how StringRange turns a ranges text into the sheet numbers it accepts.
 */
using ConvertExcelToVideo4dots;
using Xunit;

namespace Tests
{
    public class StringRangeTests
    {
        [Fact]
        public void NumbersAndSpansSelectTheirSheets()
        {
            // "1,3-4" gives the spans [1,1] and [3,4], so 2 and 5 fall outside.
            StringRange range = new StringRange("1,3-4");
            Assert.True(range.IsInRange(1));
            Assert.False(range.IsInRange(2));
            Assert.True(range.IsInRange(3));
            Assert.True(range.IsInRange(4));
            Assert.False(range.IsInRange(5));
        }

        [Fact]
        public void AnEntryWithAnAddressCountsForItsSheetAlone()
        {
            // Only the text before the first ":" is read, so "2:A1:C3" gives the span [2,2].
            StringRange range = new StringRange("2:A1:C3");
            Assert.True(range.IsInRange(2));
            Assert.False(range.IsInRange(1));
            Assert.False(range.IsInRange(3));
        }

        [Theory]
        [InlineData("")]
        [InlineData("A1:C3")]
        public void ATextThatNamesNoSheetCountsForEverySheet(string ranges)
        {
            // Neither text yields a span, since "A1" is no number, so IsInRange accepts any index.
            StringRange range = new StringRange(ranges);
            Assert.True(range.IsInRange(1));
            Assert.True(range.IsInRange(7));
        }
    }
}
