/*
 * Checks that ToLine and FromLine round-trip a summary whose message holds &, = and line breaks,
 * and that FromLine rejects a line without its prefix.
 */
using System.IO;
using TestDriven.TestRunner.Framework;
using Xunit;

namespace SilverlightExecute.TestRunner.Tests {
    public class TestResultSummaryUtilitiesTests {
        [Fact]
        public void RoundTripKeepsMessageWithAmpersandAndEquals() {
            TestResultSummary summary = new TestResultSummary();
            summary.Name = "M:Samples.Fail";
            summary.IsExecuted = true;
            summary.IsFailure = true;
            summary.Message = "a & b\r\nx = 1\n";

            string line = TestResultSummaryUtilities.ToLine(summary);
            TestResultSummary back = TestResultSummaryUtilities.FromLine(line);

            // ReadLine returns the whole line, so ToLine wrote no line break even though the
            // message holds CR LF and LF.
            Assert.Equal(line, new StringReader(line).ReadLine());
            Assert.Equal("M:Samples.Fail", back.Name);
            Assert.True(back.IsExecuted);
            Assert.False(back.IsSuccess);
            Assert.True(back.IsFailure);
            Assert.Equal(summary.Message, back.Message);
            Assert.Null(back.StackTrace);
        }

        [Fact]
        public void LineWithoutPrefixGivesNull() {
            Assert.Null(TestResultSummaryUtilities.FromLine("Name=T1&IsSuccess=True"));
        }
    }
}
