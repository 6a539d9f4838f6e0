// Stand-in for the Silverlight runtime's UdpAnySourceMulticastClient, which neither .NET Framework
// nor Mono has. It does real UDP on a socket, kept on loopback: membership and outgoing multicast
// use 127.0.0.1, so the group never reaches beyond this machine. As the runtime's client does, it
// refuses to receive before the join has completed.
using System.Threading.Tasks;

namespace System.Net.Sockets
{
    public class UdpAnySourceMulticastClient : IDisposable
    {
        private readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private readonly IPEndPoint _group;
        private volatile bool _joined;

        public UdpAnySourceMulticastClient(IPAddress groupAddress, int localPort)
        {
            _group = new IPEndPoint(groupAddress, localPort);
            // Address reuse lets several clients on one machine share the group's port.
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.Bind(new IPEndPoint(IPAddress.Any, localPort));
            _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
        }

        public IAsyncResult BeginJoinGroup(AsyncCallback callback, object state)
        {
            var join = Task.Factory.StartNew(s => _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new MulticastOption(_group.Address, IPAddress.Loopback)), state);
            join.ContinueWith(t => callback(t));
            return join;
        }

        public void EndJoinGroup(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
            _joined = true;
        }

        public IAsyncResult BeginReceiveFromGroup(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (!_joined) throw new InvalidOperationException("The multicast group has not been joined.");
            EndPoint source = new IPEndPoint(IPAddress.Any, 0);
            return _socket.BeginReceiveFrom(buffer, offset, count, SocketFlags.None, ref source, callback, state);
        }

        public int EndReceiveFromGroup(IAsyncResult result, out IPEndPoint source)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int size = _socket.EndReceiveFrom(result, ref from);
            source = (IPEndPoint)from;
            return size;
        }

        public IAsyncResult BeginSendToGroup(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return _socket.BeginSendTo(buffer, offset, count, SocketFlags.None, _group, callback, state);
        }

        public void EndSendToGroup(IAsyncResult result)
        {
            _socket.EndSendTo(result);
        }

        // Closing the socket leaves the group.
        public void Dispose()
        {
            _socket.Close();
        }
    }
}
