/*
 * Finds network readers by broadcasting a UDP probe on every IPv4 interface and waiting for
 * devices to connect back to a TCP listener. The listener starts in the constructor, and
 * SearchDevices(true) runs a loop on a background thread that accepts each connection, sends a
 * fixed text command, and raises DeviceDiscovered with the open client and the reply as the device
 * name. SearchDevices(false) or the finalizer aborts that thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;



namespace GarlaFen
{
    public class WifiDeviceDiscovery
    {
        private TcpListener listener;
        private Thread searchThread = null;
        public event EventHandler<DeviceDiscoverdEventArgs> DeviceDiscovered;

        public WifiDeviceDiscovery()
        {
            // The listener starts here, so devices that connect before a search begins wait as
            // pending connections.
            Int32 port = 321;
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
        }
        ~WifiDeviceDiscovery()
        {
            if (searchThread != null && searchThread.IsAlive)
            {
                searchThread.Abort();
            }

        }
       

        private void sendUdpBroadcast(IPAddress address)
        {
            // The socket is bound to the given local address, so the datagram leaves through that
            // interface; the bind is outside the try, so only send errors are passed over.
            UdpClient client = new UdpClient(new IPEndPoint(address, 7755));
            IPEndPoint ep = new IPEndPoint(IPAddress.Broadcast, 7755);

            Byte[] dgram = Encoding.ASCII.GetBytes("Wazzaup rm4 bitces!!!!!");
            try
            {
                client.Send(dgram, dgram.Length, ep);
            }
            catch (SocketException)
            {
                // An interface that is down or cannot reach its network is passed over; the
                // search goes on.
            }
            finally
            {
                client.Close();
            }
        }

        private void Broadcast()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    sendUdpBroadcast(ip);
                }
            }
        }

        public void SearchDevices(bool on)
        {
            // Any running search is stopped first, so at most one search thread exists.
            if (searchThread != null)
            {
                searchThread.Abort();
            }

            if (on)
            {
                searchThread = new Thread(() => SearchDevices());
                // A background thread, so the endless search does not keep the program alive.
                searchThread.IsBackground = true;
                searchThread.Start();
            }

        }

        private void SearchDevices()
        {
            Broadcast();
            int idle_polls = 0;
            while (true)
            {

                if (!listener.Pending())
                {
                    // After 21 idle polls, about 2.1 s, the count keeps rising, so the probe is
                    // repeated on every 100 ms poll until a device connects and resets it.
                    if (idle_polls++ > 20)
                    {
                        Broadcast();
                    }
                    Thread.Sleep(100);
                    continue;

                }
                idle_polls = 0;
                // Pending was true, so this accept returns without waiting.
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine("[Client connected]");
                NetworkStream stream = client.GetStream();

                string data = null;
                Byte[] bytes = new Byte[1024];

                Byte[] msgbytes = System.Text.Encoding.ASCII.GetBytes("rid\r\n");
                stream.Write(msgbytes, 0, msgbytes.Length);
                int count;
                // A single Read, up to 1024 bytes, is taken as the whole reply and decoded as
                // ASCII.
                count = stream.Read(bytes, 0, bytes.Length);
                data = System.Text.Encoding.ASCII.GetString(bytes, 0, count);
                Console.WriteLine("Received: {0}", data);

                // The client is not closed here; the handler receives it still open.
                DeviceDiscoverdEventArgs arg = new DeviceDiscoverdEventArgs() { Client = client, DeviceName = data };
                if (DeviceDiscovered != null)
                {
                    DeviceDiscovered(this, arg);
                }
            }

        }


    }
}
