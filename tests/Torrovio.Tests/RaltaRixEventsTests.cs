using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using System.Threading;
using RaltaRix;
using RaltaRix.Events;
using RaltaRix.Server.Events;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixEventsTests
    {
        private class MemoryCache : BaseCacheProvider
        {
            public readonly List<byte[]> Stored = new List<byte[]>();

            public override long GetCachedBatchCount()
            {
                lock (Stored) return Stored.Count;
            }

            public override void DeleteBatch(object batchId)
            {
                lock (Stored) Stored.Remove((byte[])batchId);
            }

            protected override void InternalCacheBatch(byte[] eventBatch)
            {
                lock (Stored) Stored.Add(eventBatch);
            }

            protected override object InternalReadOldestBatch(out byte[] eventBatch)
            {
                lock (Stored)
                {
                    eventBatch = Stored.Count == 0 ? new byte[0] : Stored[0];
                    return Stored.Count == 0 ? null : Stored[0];
                }
            }
        }

        /// <summary>Joins the event names of a batch; fails the first sends it is told to.</summary>
        private class Consumer : BaseEventConsumer
        {
            public int Failures;
            public readonly List<string> Sent = new List<string>();
            public ManualResetEvent Sending, Gate, Queued;

            // The service hands each event to its subscribers on the thread pool: this tells when one has come in.
            protected override bool ShouldProcess(EventDataArgs args)
            {
                Queued?.Set();
                return base.ShouldProcess(args);
            }

            protected override byte[] SerializeBatch(ICollection<EventDataArgs> eventBatch)
            {
                return Encoding.UTF8.GetBytes(string.Join(",", eventBatch.Select(e => e.EventName).OrderBy(n => n)));
            }

            protected override bool SendBatch(byte[] batchData)
            {
                Sending?.Set();
                Gate?.WaitOne();
                lock (Sent)
                {
                    if (Failures-- > 0) return false;
                    Sent.Add(Encoding.UTF8.GetString(batchData));
                    return true;
                }
            }
        }

        private static MemoryCache NewCache(bool encrypt)
        {
            var cache = new MemoryCache();
            cache.Initialize(new ServiceContainer(), new CacheProviderModel { Encrypt = encrypt, WaitWhenEmpty = 10, WaitOnError = 10 });
            return cache;
        }

        [Fact]
        public void BatchThatFailsToSendIsCachedAndSentLater()
        {
            var events = new EventDataService(null);
            var services = new ServiceContainer();
            services.AddService(typeof(IEventDataService), events);
            var cache = NewCache(false);
            var settings = new ConsumerModel
            {
                BatchSize = 2, SendFailuresBeforeWaiting = 5,
                EventSources = { EventSource.Runtime },
                CacheProvider = new CacheProviderModel { WaitWhenEmpty = 10, WaitOnError = 10 },
            };
            var consumer = new Consumer { Failures = 1 };
            consumer.Initialize(services, settings, cache);
            try
            {
                events.OnEventDataOccurred(this, new EventDataArgs("filtered", EventSource.Adapter));
                events.OnEventDataOccurred(this, new EventDataArgs("a", EventSource.Runtime));
                events.OnEventDataOccurred(this, new EventDataArgs("b", EventSource.Runtime));

                for (int i = 0; i < 500 && (consumer.Sent.Count == 0 || cache.GetCachedBatchCount() > 0); i++)
                    Thread.Sleep(10);

                Assert.Equal(new[] { "a,b" }, consumer.Sent);
                Assert.Equal(0, cache.GetCachedBatchCount());
            }
            finally
            {
                consumer.Stop();
            }
        }

        [Fact]
        public void StopSendsTheEventsQueuedWhileABatchWasBeingSent()
        {
            var events = new EventDataService(null);
            var services = new ServiceContainer();
            services.AddService(typeof(IEventDataService), events);
            var consumer = new Consumer { Sending = new ManualResetEvent(false), Gate = new ManualResetEvent(false) };
            consumer.Initialize(services, new ConsumerModel { BatchSize = 1, SendFailuresBeforeWaiting = 5 }, null);

            events.OnEventDataOccurred(this, new EventDataArgs("a", EventSource.Runtime));
            Assert.True(consumer.Sending.WaitOne(5000));
            consumer.Queued = new ManualResetEvent(false);
            events.OnEventDataOccurred(this, new EventDataArgs("b", EventSource.Runtime));
            Assert.True(consumer.Queued.WaitOne(5000));
            var stop = new Thread(consumer.Stop);
            stop.Start();
            Thread.Sleep(300);
            consumer.Gate.Set();

            Assert.True(stop.Join(10000));
            Assert.Equal(new[] { "a", "b" }, consumer.Sent);
        }

        [Fact]
        public void InitializeRefusesMissingServiceAndASecondCall()
        {
            Assert.Throws<ServiceNotAvailableException>(() =>
                new Consumer().Initialize(new ServiceContainer(), new ConsumerModel(), null));

            var cache = NewCache(false);
            Assert.Throws<ApplicationException>(() => cache.Initialize(new ServiceContainer(), new CacheProviderModel()));
        }

        [Fact]
        public void EncryptedBatchesCarryTheHeaderAndReadBackPlain()
        {
            byte[] data = Encoding.UTF8.GetBytes("<Events/>");

            var encrypted = NewCache(true);
            encrypted.CacheBatch(data);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2, 3, 4, 1, 2, 3, 4 }, encrypted.Stored[0].Take(12));
            Assert.NotEqual(data, encrypted.Stored[0].Skip(12));
            byte[] read;
            encrypted.ReadOldestBatch(out read);
            Assert.Equal(data, read);

            var plain = NewCache(false);
            plain.CacheBatch(data);
            Assert.Same(data, plain.Stored[0]);
            plain.ReadOldestBatch(out read);
            Assert.Equal(data, read);
        }

        [Fact]
        public void CopiedEventKeepsItsUserAndHasMetadataOfItsOwn()
        {
            var original = new EventDataArgs("a", EventSource.Runtime) { UserId = "bob" };
            var copy = new EventDataArgs(original);
            copy.AddData(EventMetadataInstance.Create("step", EventMetadataType.Attribute, "1"));

            Assert.Equal("bob", copy.UserId);
            Assert.True(copy.Data.ContainsMetadataName("step"));
            Assert.False(original.Data.ContainsMetadataName("step"));
        }
    }
}
