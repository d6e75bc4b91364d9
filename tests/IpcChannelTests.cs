using System;
using System.Collections.Concurrent;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, never in parallel with each other.
    /// </summary>
    [Collection("TalnoLia")]
    public class IpcChannelTests
    {
        /// <summary>
        /// A new name for each test, so a pipe instance left open by another test is never reached.
        /// "N" gives 32 hex digits with no hyphens.
        /// </summary>
        private static string PipeName() => "talnolia-test-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void Send_MessageReachesReceiverCallback()
        {
            string pipe = PipeName();
            var messages = new BlockingCollection<string>();
            using (var receiver = new IpcChannelReceiver(pipe, messages.Add, e => { }))
            {
                receiver.Start();
                // The non-ASCII character checks that the text survives encoding on both ends.
                Assert.True(IpcChannelSender.Send(pipe, "show ü", 2000));
                Assert.True(messages.TryTake(out string message, 5000));
                Assert.Equal("show ü", message);
            }
        }

        [Fact]
        public void EmptyMessage_GoesToErrorCallback_ReceiverListensOn()
        {
            string pipe = PipeName();
            var messages = new BlockingCollection<string>();
            var errors = new BlockingCollection<Exception>();
            using (var receiver = new IpcChannelReceiver(pipe, messages.Add, errors.Add))
            {
                receiver.Start();
                Assert.True(IpcChannelSender.Send(pipe, "", 2000));
                Assert.True(errors.TryTake(out Exception error, 5000));
                Assert.IsType<InvalidOperationException>(error);
                // The next connection may reach the faulted instance before it closes: send again.
                string message = null;
                // At most 10 tries, each waiting up to 500 ms to send and 100 ms to receive, so
                // about 6 s at worst.
                for (int i = 0; i < 10 && message == null; i++)
                {
                    IpcChannelSender.Send(pipe, "next", 500);
                    messages.TryTake(out message, 100);
                }
                Assert.Equal("next", message);
                // Only the empty message may fault. The retries must not add an error.
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void Send_WithoutReceiver_ReturnsFalse()
        {
            // With nothing listening, the connect times out after 100 ms and Send reports false
            // instead of throwing.
            Assert.False(IpcChannelSender.Send(PipeName(), "x", 100));
        }
    }
}
