/*
 * Checks that Peer instances on one machine exchange bytes only while opened. Each test opens
 * peers through OpenedPeer, which waits up to five seconds for the Opened state, and subscribes
 * queues with Heard before anything is sent. WaitFor then polls until a decoded payload equals the
 * expected text plus this test's id. Ending every payload with that id means messages from other
 * peers or earlier tests never match.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using Syrorel.Net.SilverPeer.Client;
using Xunit;

namespace Syrorel.Net.Chat.Desktop.Tests
{
    public class PeerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own suffix.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString();

        private static Peer OpenedPeer()
        {
            var peer = new Peer();
            peer.Open();
            Assert.True(SpinWait.SpinUntil(() => peer.ClientState == Peer.ClientStatesEnum.Opened, 5000));
            return peer;
        }

        private static ConcurrentQueue<MessageReceivedEventArgs> Heard(Peer peer)
        {
            var heard = new ConcurrentQueue<MessageReceivedEventArgs>();
            peer.MessageReceived += (s, e) => heard.Enqueue(e);
            return heard;
        }

        private static string Text(MessageReceivedEventArgs e)
        {
            return Encoding.UTF8.GetString(e.Data, 0, e.Size);
        }

        private bool WaitFor(ConcurrentQueue<MessageReceivedEventArgs> heard, string text)
        {
            return SpinWait.SpinUntil(() => heard.Any(e => Text(e) == text + _id), 5000);
        }

        [Fact]
        public void BytesSentByOnePeerReachAnother()
        {
            var sender = OpenedPeer();
            // The receiver is subscribed before the send, so the message cannot arrive unseen.
            var heard = Heard(OpenedPeer());

            sender.Send(Encoding.UTF8.GetBytes("peer " + _id));

            Assert.True(WaitFor(heard, "peer "));
            Assert.NotNull(heard.First(e => Text(e) == "peer " + _id).Endpoint);
        }

        [Fact]
        public void PeerThatIsNotOpenedSendsNothing()
        {
            var heard = Heard(OpenedPeer());
            var closed = OpenedPeer();
            closed.Close();

            new Peer().Send(Encoding.UTF8.GetBytes("never opened " + _id));
            closed.Send(Encoding.UTF8.GetBytes("closed " + _id));
            OpenedPeer().Send(Encoding.UTF8.GetBytes("marker " + _id));

            // The marker goes out last from an opened peer, so a single id-tagged message means
            // both earlier sends were dropped.
            Assert.True(WaitFor(heard, "marker "));
            Assert.Single(heard, e => Text(e).EndsWith(_id));
        }

        [Fact]
        public void ClosedPeerRaisesNoMessageReceived()
        {
            var closed = OpenedPeer();
            var heardWhenClosed = Heard(closed);
            closed.Close();
            var heard = Heard(OpenedPeer());

            OpenedPeer().Send(Encoding.UTF8.GetBytes("after close " + _id));

            Assert.True(WaitFor(heard, "after close "));
            // The pause gives a late delivery to the closed peer's handler time to appear before
            // checking that none came.
            Thread.Sleep(200);
            Assert.DoesNotContain(heardWhenClosed, e => Text(e).EndsWith(_id));
        }
    }
}
