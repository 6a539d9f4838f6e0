/*
 * Wraps a Peer for a chat view. The constructor subscribes to the peer's MessageReceived event and
 * opens the peer. Incoming byte payloads are decoded as UTF-16 text, added to MessageList as
 * "address:text" and raised again through IncomingMessageReceived. SendMessage encodes text the
 * same way before passing it to the peer. Work for received messages goes through UIDispatcher
 * when one is set.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Syrorel.Net.SilverPeer.Client;
using System.Text;
using System.Windows;
using System.Windows.Threading;

// The namespace will be the same as the project name.
namespace Syrorel.Net.Chat.Desktop.ViewModel
{
    /// <summary>
    /// A view model for the chat control.
    /// </summary>
    public class ChatViewModel : INotifyPropertyChanged
    {
        SilverPeer.Client.Peer _peer = new Peer();

        public event EventHandler<IncomingMessageReceivedEventArgs> IncomingMessageReceived;

        public class IncomingMessageReceivedEventArgs : EventArgs
        {
            public string Message { get; set; }
            public string Source { get; set; }
        }

        public ChatViewModel()
        {
            Initialize();
        }

        private Dispatcher _UIDispatcher;
        public Dispatcher UIDispatcher
        {
            get { return _UIDispatcher; }
            set { _UIDispatcher = value; }
        }


        private void Initialize()
        {
            _peer.MessageReceived += new EventHandler<MessageReceivedEventArgs>(_peer_MessageReceived);
            _peer.Open();
        }

        void _peer_MessageReceived(object sender, SilverPeer.Client.MessageReceivedEventArgs e)
        {
            // Decoding, the list update and raising the event are grouped so they all run together
            // on one thread.
            Action act = () =>
            {
                // Only the first Size bytes of Data are decoded, so a Size of 10 gives five UTF-16
                // characters.
                string message = System.Text.Encoding.Unicode.GetString(e.Data, 0, e.Size);
                this.MessageList.Add(string.Format("{0}:{1}", e.Endpoint.Address.ToString(), message));
                OnIncomingMessageReceived(message, e.Endpoint.Address.ToString());
            };

            // UIDispatcher is assigned only after the constructor has already opened the peer, so
            // messages that arrive before then, or when no dispatcher is set, run inline on the
            // thread that raised the event.
            if (UIDispatcher != null)
                UIDispatcher.BeginInvoke(act);
            else
                act();
        }

        /// <summary>
        /// The list of messages displayed in the chat box.
        /// </summary>
        private ObservableCollection<String> _MessageList;
        public ObservableCollection<String> MessageList
        {
            get
            {
                // The list is created lazily through the setter, so the first read also raises
                // PropertyChanged for MessageList.
                if (_MessageList == null)
                    this.MessageList = new ObservableCollection<string>();

                return _MessageList;
            }
            set
            {
                if (_MessageList != value)
                {
                    _MessageList = value;
                    OnPropertyChanged("MessageList");
                }
            }
        }

        public void SendMessage(string message)
        {
            // Encoded as UTF-16 to match the decoding in the receive handler; an empty string
            // gives an empty array, which is still passed to Send.
            byte[] data = System.Text.Encoding.Unicode.GetBytes(message);
            _peer.Send(data);

        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnIncomingMessageReceived(string message, string source = null)
        {
            if (IncomingMessageReceived != null)
            {
                IncomingMessageReceived(this, new IncomingMessageReceivedEventArgs() { Message = message, Source = source });
            }
        }

        /// <summary>
        /// Raises change notification events via the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
