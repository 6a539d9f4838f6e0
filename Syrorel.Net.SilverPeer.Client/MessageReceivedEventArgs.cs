/*
 * Carries one received message to event handlers: the buffer, how many of its bytes hold the
 * message, and the sender's endpoint.
 */
using System;
using System.Net;

namespace Syrorel.Net.SilverPeer.Client
{
    public class MessageReceivedEventArgs : EventArgs
    {
        #region Constructors

        public MessageReceivedEventArgs()
        {
        }

        /// <summary>
        /// The endpoint is optional and stays null when a caller leaves it out.
        /// </summary>
        public MessageReceivedEventArgs(byte[] data, int size, IPEndPoint endpoint = null)
        {
            Data = data;
            Size = size;
            Endpoint = endpoint;
        }
        #endregion

        #region Members

        public byte[] Data { get; set; }


        public int Size { get; set; }

        public IPEndPoint Endpoint { get; set; }
        #endregion
    }
}
