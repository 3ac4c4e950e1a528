/*
 * Steps a four-phase progress bar with Next and Previous and checks both spot arrays. Exactly one
 * phase is active, and neither command moves past the first or last phase.
 */
using Publisher.ViewModels;
using Xunit;

namespace Publisher.Tests
{
    public class ProgressPhaseBarTests
    {
        [Fact]
        public void NextAndPreviousMoveOnePhaseAndStopAtTheEnds()
        {
            var bar = new ProgressPhaseBarViewModel();
            // The active and inactive images of the first spot set, reused in every comparison
            // below.
            string on = bar.ActiveSpot1, off = bar.DesactiveSpot1;

            // Previous at the first phase changes nothing.
            bar.Previous.Execute(null);
            Assert.Equal(new[] { on, off, off, off }, bar.PhasesSpot1);
            Assert.Equal(new[] { bar.ActiveSpot2, bar.DesactiveSpot2, bar.DesactiveSpot2, bar.DesactiveSpot2 }, bar.PhasesSpot2);

            bar.Next.Execute(null);
            Assert.Equal(new[] { off, on, off, off }, bar.PhasesSpot1);

            bar.Next.Execute(null);
            bar.Next.Execute(null);
            Assert.Equal(new[] { off, off, off, on }, bar.PhasesSpot1);
            // Next at the last phase changes nothing.
            bar.Next.Execute(null);
            Assert.Equal(new[] { off, off, off, on }, bar.PhasesSpot1);
            Assert.Equal(new[] { bar.DesactiveSpot2, bar.DesactiveSpot2, bar.DesactiveSpot2, bar.ActiveSpot2 }, bar.PhasesSpot2);

            bar.Previous.Execute(null);
            Assert.Equal(new[] { off, off, on, off }, bar.PhasesSpot1);
            Assert.Equal(new[] { bar.DesactiveSpot2, bar.DesactiveSpot2, bar.ActiveSpot2, bar.DesactiveSpot2 }, bar.PhasesSpot2);
        }
    }
}
