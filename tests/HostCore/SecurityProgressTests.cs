/*
 * Tests SecurityProgress, which reports the start, continuation and end of a background progress
 * as message cells to the FeedbackService of the context's HwcnBasics facade dlc. The tests check
 * the message ids, display strategy and arguments of those cells. They also check that a running
 * id cannot be started twice, that an ended id cannot be continued, and that nothing is logged in
 * a "Conversion" scope.
 */
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities;
using Xunit;

namespace Ncm.Utilities.Tests.HostCore
{
    public class SecurityProgressTests
    {
        [Fact]
        public void J7_StartContinueEndLogCellsWithTheTextsAndTheStartNumber()
        {
            var context = new WorkingContext();
            // The cast to FeedbackService gives access to the Cells it recorded.
            var feedback = (FeedbackService)context.LoadHwcnBasicsFacadeDlc().FeedbackService;
            using (ISecurityProgress progress = new SecurityProgress(context))
            {
                // The first cell is expected to carry these arguments unchanged, in the same
                // order.
                IMessageCell start = progress.Start(5, true, false, "Caption", "Core", "Step 1", 0, 10);
                progress.Continue(5, "Core", "Step 2", 4);
                progress.End(5);

                MessageCell[] cells = feedback.Cells.ToArray();
                Assert.Equal(new[] { "StartBackgroundProgress", "ContinueBackgroundProgress", "EndBackgroundProgress" }, cells.Select(c => c.MessageId));
                Assert.All(cells, c => Assert.Equal(DisplayStrategy.StatusbarProgressBar, c.Strategy));
                Assert.Equal(new object[] { 5, true, false, "Caption", "Core", "Step 1", 0, 10 }, cells[0].Parameters.Args);
                // The continue and end cells carry the start cell's SequentialNumber, not the id 5
                // the caller used.
                Assert.Equal(new object[] { start.SequentialNumber, "Core", "Step 2", 4 }, cells[1].Parameters.Args);
                Assert.Equal(new object[] { start.SequentialNumber }, cells[2].Parameters.Args);
            }
        }

        [Fact]
        public void J7_ARunningIdIsNotStartedAgainAndAnEndedIdIsNotContinued()
        {
            var context = new WorkingContext();
            using (var progress = new SecurityProgress(context))
            {
                Assert.NotNull(progress.Start(1, "Caption", "Core", "Text"));
                // Starting an id that is still running gives null. After End, Continue gives null,
                // and the same id can be started again.
                Assert.Null(progress.Start(1, "Caption", "Core", "Text"));
                Assert.NotNull(progress.End(1));
                Assert.Null(progress.Continue(1, "Core", "Text"));
                Assert.NotNull(progress.Start(1, "Caption", "Core", "Text"));
            }
        }

        [Fact]
        public void J7_NothingIsLoggedInTheConversionScope()
        {
            // A context created with the scope "Conversion" makes Start and End return null, and
            // no cell is recorded.
            var context = new WorkingContext("Conversion");
            using (var progress = new SecurityProgress(context))
            {
                Assert.Null(progress.Start(1, "Caption", "Core", "Text"));
                Assert.Null(progress.End(1));
            }

            Assert.Empty(((FeedbackService)context.LoadHwcnBasicsFacadeDlc().FeedbackService).Cells);
        }
    }
}
