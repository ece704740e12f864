/*
 * Checks that a quick-release event stops calling handlers whose release check returns true. It
 * also checks that removing a handler only takes it out of the invocation list after a delay,
 * which the test polls for up to five seconds.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Melradex.Core.Common.EventExtensions;
using Xunit;

namespace Melradex.Tests
{
    public class QuickReleaseEventTests
    {
        [Fact]
        public void ReleasedHandlersStopFiringAndLeaveTheListAfterTheDelay()
        {
            var quickEvent = new QuickReleaseEventScheduler().MakeQuickReleaseEvent();
            int kept = 0, released = 0;
            bool isReleased = false;
            var keptHandler = new QuickReleaseEventHandler((s, e) => kept++, () => false);
            var releasedHandler = new QuickReleaseEventHandler((s, e) => released++, () => isReleased);
            quickEvent.AddQuickReleaseEventHandler(keptHandler);
            quickEvent.AddQuickReleaseEventHandler(releasedHandler);

            quickEvent.FireEvent(this, EventArgs.Empty);
            // Setting the flag after the first fire makes the second fire skip releasedHandler,
            // giving kept 2 and released 1.
            isReleased = true;
            quickEvent.FireEvent(this, EventArgs.Empty);
            quickEvent.RemoveQuickReleaseEventHandler(releasedHandler);
            // Right after removal the list is expected to still hold both entries.
            int listedAtOnce = quickEvent.GetInvocationList().Length;
            var pruning = Stopwatch.StartNew();
            // Polls every 20 ms until one entry is left or 5 s have passed; if pruning never
            // happens, the final assertion fails.
            while (quickEvent.GetInvocationList().Length > 1 && pruning.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }

            Assert.Equal(2, kept);
            Assert.Equal(1, released);
            Assert.Equal(2, listedAtOnce);
            // The one remaining entry must be keptHandler's own EventHandler delegate.
            Assert.Equal(new EventHandler[] { keptHandler.EventHandler }, quickEvent.GetInvocationList());
        }
    }
}
