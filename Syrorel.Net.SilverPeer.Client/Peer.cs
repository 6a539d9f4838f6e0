/*
 * Joins a UDP any-source multicast group, sends byte arrays to it and raises MessageReceived for
 * each datagram that arrives. Initialize builds the channel, and Open builds it if needed and
 * starts an asynchronous join. When the join completes, the state becomes Opened and a receive
 * loop starts, in which each finished receive starts the next one. Close sets the state to Closed
 * and disposes the channel, so later receive callbacks stop the loop and Send does nothing.
 * Handlers are invoked from inside the receive callback.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Syrorel.Net.SilverPeer.Client
{
    public class Peer
    {
        #region Event MessageReceived

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        #endregion

        #region Private Members
        /// <summary>
        /// The address and port are read only by Initialize and nothing assigns them, so every Peer
        /// joins the same group.
        /// </summary>
        private string _channelAddress = "224.0.0.1";
        private int _channelPort = 3007;
       
        private IAsyncResult _openResult;

        /// <summary>
        /// Null before Initialize and after Close; Open builds a new one when it finds null.
        /// </summary>
        private UdpAnySourceMulticastClient _channel;

        #endregion

        #region Client State Management
        /// <summary>
        /// Initialize is the first member, so a new Peer's state starts as Initialize until Open
        /// runs.
        /// </summary>
        public enum ClientStatesEnum
        {
            Initialize,
            Opening,
            Opened,
            Closing,
            Closed,
        }

        private ClientStatesEnum _clientState;
        public ClientStatesEnum ClientState
        {
            get { return _clientState; }
            // The public setter lets callers change the state directly, which decides whether Send
            // sends and whether the receive loop continues.
            set { _clientState = value; }
        }

        #endregion
        /// <summary>
        /// Only creates the channel; it neither joins the group nor changes the state.
        /// </summary>
        public void Initialize()
        {
            _channel = new UdpAnySourceMulticastClient(
                IPAddress.Parse(_channelAddress), 
                _channelPort);
        }

        public void Open()
        {
            // Reopening after Close relies on this, because Close leaves the channel null.
            if (_channel == null) Initialize();

            ClientState = ClientStatesEnum.Opening;

            // The join completes later, on its callback; Open returns while the state is still
            // Opening, and receiving starts once the join has completed.
            _openResult = _channel.BeginJoinGroup(result => 
                                                      {
                                                          // If the join failed, EndJoinGroup throws here, so
                                                          // the state stays Opening and no receive is started.
                                                          _channel.EndJoinGroup(result);
                                                          ClientState = ClientStatesEnum.Opened;
                                                          Receive();
                                                      }, null);
        }

        public void Close()
        {
            // The channel is disposed, which leaves the group; Open builds a new one.
            ClientState = ClientStatesEnum.Closed;
            if (_channel != null) _channel.Dispose();
            _channel = null;
        }


        private void Receive()
        {
            // A new buffer is made for every receive, so the array handed to handlers is not
            // overwritten by the next message; only the first Size bytes are valid. It holds the
            // largest UDP datagram, so no message is cut short.
            var receiveBuffer = new byte[65536];

            _channel.BeginReceiveFromGroup(receiveBuffer, 0, receiveBuffer.Length, r =>
                                                                                   {
                                                                                       // A receive that completes after Close returns
                                                                                       // without ending the receive or starting another,
                                                                                       // which ends the loop.
                                                                                       if (ClientState == ClientStatesEnum.Closing || ClientState == ClientStatesEnum.Closed) return;

                                                                                       try
                                                                                       {
                                                                                           IPEndPoint endpoint;

                                                                                           // size is the datagram's length, so bytes past it in
                                                                                           // the buffer stay zero.
                                                                                           int size = _channel.EndReceiveFromGroup(r, out endpoint);

                                                                                           OnMessageReceived(receiveBuffer, size, endpoint);
                                                                                       }
                                                                                       catch (Exception)
                                                                                       {
                                                                                       }
                                                                                       finally
                                                                                       {
                                                                                           // Runs even when the receive or a handler throws,
                                                                                           // because the empty catch swallows the exception, so
                                                                                           // one bad message does not stop the loop.
                                                                                           Receive();
                                                                                       }
                                                                                   }, null);
        }

        public void Send(byte[] data)
        {
            // Sends are dropped without notice unless the join has completed; a Send right after
            // Open, while the state is still Opening, does nothing.
            if (ClientState == ClientStatesEnum.Opened)
                _channel.BeginSendToGroup(data, 0, data.Length, r =>
                                                                _channel.EndSendToGroup(r), 
                                                                null);
        }

        /// <summary>
        /// Raises the message received event
        /// </summary>
        protected void OnMessageReceived(byte[] data, int size, IPEndPoint endpoint)
        {
            // Every handler gets the same buffer array, not a copy, so a change one handler makes
            // is seen by the handlers after it.
            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageReceivedEventArgs(data, size, endpoint));    
            }
        }
    }
}
