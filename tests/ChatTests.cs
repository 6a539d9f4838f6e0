using System;
using System.Threading;
using Syrorel.Net.Chat.Desktop.ViewModel;
using Xunit;

// Every peer shares 224.0.0.1:3007, so tests that open peers run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrorel.Net.Chat.Desktop.Tests
{
    public class ChatTests
    {
        [Fact]
        public void MessageSentInOneChatShowsInTheOther()
        {
            // Made as MainPage makes them; UIDispatcher stays null under Mono.
            var sender = new ChatViewModel();
            var receiver = new ChatViewModel();
            string text = "grüße ✓ " + Guid.NewGuid();
            ChatViewModel.IncomingMessageReceivedEventArgs incoming = null;
            receiver.IncomingMessageReceived += (s, e) => { if (e.Message == text) incoming = e; };

            // Sends are dropped until the peer's join completes, so send until the other chat hears.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                sender.SendMessage(text);
                return SpinWait.SpinUntil(() => incoming != null, 200);
            }, 5000));

            Assert.Equal("127.0.0.1", incoming.Source);
            Assert.Contains("127.0.0.1:" + text, receiver.MessageList);
        }
    }
}
