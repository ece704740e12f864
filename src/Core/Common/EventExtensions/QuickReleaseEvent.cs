/*
 * Handlers are wrapped with a release predicate, and firing skips any handler whose predicate
 * returns true. Removing a handler asks the scheduler for a rebuild. The scheduler then starts a
 * 10 ms periodic timer, and each new request resets its countdown. Once the countdown runs out
 * with no new requests, every event still waiting is rebuilt without its released handlers, and
 * the timer is disposed. _padLock guards the pending set, the timer and the counter, so scheduling
 * and clearing do not overlap.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melradex.Core.Common.EventExtensions
{
    /// <summary>
    /// This class creates a scheduler for automatic timed clearing of events subscribers list.
    /// It will clear all release events after a few milliseconds;
    /// </summary>
    public class QuickReleaseEventScheduler
    {
        /// <summary>
        /// The new event stays in _events until DestroyEvent removes it.
        /// </summary>
        public QuickReleaseEvent MakeQuickReleaseEvent()
        {
            var currentEvent = new QuickReleaseEvent(this);
            _events.TryAdd(currentEvent, currentEvent);

            return currentEvent;
        }

        public void DestroyEvent(QuickReleaseEvent eEvent)
        {
            _events.TryRemove(eEvent, out _);
        }

        private readonly ConcurrentDictionary<QuickReleaseEvent, QuickReleaseEvent> _events =
            new ConcurrentDictionary<QuickReleaseEvent, QuickReleaseEvent>();

        /// <summary>
        /// Used as a set: each key maps to itself, so an event asking several times is rebuilt only
        /// once per round.
        /// </summary>
        private ConcurrentDictionary<QuickReleaseEvent, QuickReleaseEvent> _releaseEventsCollection =
            new ConcurrentDictionary<QuickReleaseEvent, QuickReleaseEvent>();

        private readonly object _padLock = new object();

        private const int MAX_TIMER_COUNTER = 7;

        private int _timerCounter = MAX_TIMER_COUNTER;

        private Timer _executeTimer;

        internal void ScheduleRebuild(QuickReleaseEvent quickReleaseEvent)
        {
            lock (_padLock)
            {
                if (_executeTimer == null)
                {
                    // First tick after 10 ms, then every 10 ms. The timer runs only while rebuilds
                    // are pending.
                    _executeTimer = new Timer(_executeTimer_Elapsed, null, 10, 10);
                }
                else
                {
                    // A new request while the timer is running restarts the countdown. A burst of
                    // removals therefore gives one rebuild about 80 ms after the last one.
                    _timerCounter = MAX_TIMER_COUNTER;
                }

                if (!_releaseEventsCollection.ContainsKey(quickReleaseEvent))
                {
                    _releaseEventsCollection.TryAdd(quickReleaseEvent, quickReleaseEvent);
                }
            }
        }

        private void _executeTimer_Elapsed(object sender)
        {
            // Ticks 1 to 7 count 7 down to 0, and tick 8 clears. That is about 80 ms from the last
            // request.
            if (_timerCounter > 0)
            {
                Interlocked.Decrement(ref _timerCounter);
                return;
            }

            ClearAllReleasedEvents();
        }

        /// <summary>
        /// Runs under _padLock so no request slips in between rebuilding and clearing. The timer is
        /// disposed and set to null, and the counter is reset, so the next ScheduleRebuild starts a
        /// fresh timer.
        /// </summary>
        private void ClearAllReleasedEvents()
        {
            lock (_padLock)
            {
                foreach (var eventCollection in _releaseEventsCollection)
                {
                    eventCollection.Key.RebuildEvent();
                }

                _releaseEventsCollection.Clear();
                if (_executeTimer != null)
                {
                    _executeTimer.Dispose();
                }
                _executeTimer = null;
                _timerCounter = MAX_TIMER_COUNTER;
            }
        }
    }

    /// <summary>
    /// An event whose released handlers are dropped by its scheduler.
    /// </summary>
    public class QuickReleaseEvent
    {
        private readonly QuickReleaseEventScheduler _scheduler;
        /// <summary>
        /// A set, so adding the same handler object twice keeps one entry.
        /// </summary>
        private HashSet<QuickReleaseEventHandler> _handlers = new HashSet<QuickReleaseEventHandler>();
        private readonly object _syncObj = new object();

        internal QuickReleaseEvent(QuickReleaseEventScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public void AddQuickReleaseEventHandler(QuickReleaseEventHandler eventHandler)
        {
            lock (_syncObj)
                _handlers.Add(eventHandler);
        }

        /// <summary>
        /// Removal does not touch the set. At rebuild time, every handler whose release predicate
        /// returns true is dropped.
        /// </summary>
        public void RemoveQuickReleaseEventHandler(QuickReleaseEventHandler eventHandler)
        {
            ScheduleRebuild();
        }

        public void FireEvent(object sender, System.EventArgs args)
        {
            QuickReleaseEventHandler[] handlers;
            // Handlers are copied under the lock and run outside it. A handler can then add
            // handlers, or a rebuild can replace the set, while firing is in progress.
            lock (_syncObj)
                handlers = _handlers.ToArray();

            foreach (var handler in handlers)
                if (handler.ShouldRegisterEvent())
                    handler.EventHandler(sender, args);
        }

        public System.EventHandler[] GetInvocationList()
        {
            // Includes handlers that are already released but not yet pruned. The lock keeps a
            // rebuild from changing the set while it is read.
            lock (_syncObj)
                return _handlers.Select(item => item.EventHandler).ToArray();
        }

        private void ScheduleRebuild()
        {
            _scheduler.ScheduleRebuild(this);
        }

        /// <summary>
        /// Builds a new set instead of removing entries in place. It is called by the scheduler
        /// while that holds its own lock.
        /// </summary>
        internal void RebuildEvent()
        {
            lock (_syncObj)
            {
                var tmpHandlers = _handlers.ToArray();
                _handlers = new HashSet<QuickReleaseEventHandler>();
                foreach (var handler in tmpHandlers)
                {
                    if (handler.ShouldRegisterEvent())
                    {
                        _handlers.Add(handler);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This class is a special class to be called from QuickReleaseEvents, making it possible to remove/release events;
    /// </summary>
    public class QuickReleaseEventHandler
    {
        private readonly System.EventHandler _eventHandler;
        private readonly System.Func<bool> _isReleasingEvent;

        public QuickReleaseEventHandler(System.EventHandler eventHandler, System.Func<bool> isReleasingEvent)
        {
            _eventHandler = eventHandler;
            _isReleasingEvent = isReleasingEvent;
        }

        public System.EventHandler EventHandler
        {
            get
            {
                return _eventHandler;
            }
        }

        internal bool ShouldRegisterEvent()
        {
            // Called on every fire and every rebuild, so it should be cheap and free of side
            // effects.
            return !_isReleasingEvent();
        }
    }
}
