/*
 * Tests the process-wide messages manager, which maps message names to registered callbacks with
 * or without a parameter, and the COM manager, which relays notifications as key and value arrays.
 * Since the manager is shared, each test uses its own message names. xUnit makes a new instance
 * per test, so the instance fields count calls for one test only. The tests expect registrations
 * to hold their targets weakly, to survive concurrent registering, and to refuse a notification
 * whose argument count does not fit the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Melradex.Core.Common.MVVM;
using Xunit;

namespace Melradex.Tests
{
    /// <summary>
    /// Synergy.MessagesManager is one per process: each test uses its own messages.
    /// </summary>
    public class MessagesTests
    {
        /// <summary>
        /// This field is static because the parallel test registers the static CountShared, and
        /// Interlocked keeps the increments from four threads exact.
        /// </summary>
        private static int _sharedCalls;
        private int _calls;
        private string _last;

        private static MessagesManager Manager
        {
            get { return Synergy.MessagesManager; }
        }

        [Fact]
        public void RegistrantsAreNotifiedWithAndWithoutAParameterUntilUnregistered()
        {
            Manager.Register("plain", Count);
            Manager.Register<string>("withParameter", Take);
            Manager.NotifyRegistrants("plain");
            Manager.NotifyRegistrants("withParameter", "value");

            Manager.UnRegister("plain", Count);
            Manager.UnRegister<string>("withParameter", Take);
            Manager.NotifyRegistrants("plain");
            Manager.NotifyRegistrants("withParameter", "other");

            // Only the two notifications sent before unregistering arrive.
            Assert.Equal(1, _calls);
            Assert.Equal("value", _last);
        }

        [Fact]
        public void NotifyingRefusesAParameterThatTheRegistrantsDoNotTake()
        {
            Manager.Register("takesNone", Count);
            Manager.Register<int>("takesInt", number => _calls += number);

            // A mismatch in either direction throws, and _calls stays 0, so no callback ran.
            Assert.Throws<TargetParameterCountException>(() => Manager.NotifyRegistrants("takesNone", 1));
            Assert.Throws<TargetParameterCountException>(() => Manager.NotifyRegistrants("takesInt"));
            Assert.Throws<ArgumentException>(() => Manager.NotifyRegistrants(null));
            Assert.Equal(0, _calls);
        }

        [Fact]
        public void RegistrationsFromManyThreadsAreAllKept()
        {
            var start = new ManualResetEventSlim();
            var threads = new Task[4];
            // Four long-running tasks wait on one event, so their 500 registrations each overlap;
            // 2000 calls show none was lost.
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = Task.Factory.StartNew(() =>
                {
                    start.Wait();
                    for (int n = 0; n < 500; n++)
                    {
                        Manager.Register("parallel", CountShared);
                    }
                }, TaskCreationOptions.LongRunning);
            }
            start.Set();
            Task.WaitAll(threads);
            Manager.NotifyRegistrants("parallel");

            Assert.Equal(2000, _sharedCalls);
        }

        [Fact]
        public void ACollectedTargetNoLongerFires()
        {
            // Registered from a thread that ends, so no stack holds the target.
            var thread = new Thread(() => Manager.Register("weak", new Counter().Count));
            thread.Start();
            thread.Join();
            // Collecting and waiting for finalizers frees the unreferenced Counter, so the
            // notification finds no live target.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Manager.NotifyRegistrants("weak");

            Assert.Equal(0, Counter.Calls);
        }

        [Fact]
        public void ComManagerRelaysNotificationsAndSendsMessagesUntilDisposed()
        {
            var relayed = new List<string>();
            var com = new MessagesComManager();
            com.MessegesManagerEvent += (string message, ref string[] keys, ref string[] values) =>
                relayed.Add(message + ":" + string.Join(",", keys) + "=" + string.Join(",", values));
            Manager.Register<string>("sent", Take);

            // An array of object pairs reaches the COM event as separate key and value arrays.
            Manager.NotifyRegistrants("pairs", new[] { new KeyValuePair<object, object>("k1", "v1"), new KeyValuePair<object, object>("k2", 2) });
            // A plain string is relayed under the key Key and also reaches the string registrant.
            com.SendMessage("sent", "text");
            // After Dispose nothing more is relayed, so afterDispose adds no entry.
            com.Dispose();
            Manager.NotifyRegistrants("afterDispose");

            Assert.Equal("text", _last);
            Assert.Equal(new[] { "pairs:k1,k2=v1,2", "sent:Key=text" }, relayed);
        }

        private void Count()
        {
            _calls++;
        }

        private static void CountShared()
        {
            Interlocked.Increment(ref _sharedCalls);
        }

        private void Take(string value)
        {
            _last = value;
        }

        private class Counter
        {
            public static int Calls;

            public void Count()
            {
                Calls++;
            }
        }
    }
}
