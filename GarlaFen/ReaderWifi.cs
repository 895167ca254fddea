/*
 * Implements ReaderConnection over a TcpClient that is passed in and already set up, reading and
 * writing through its NetworkStream. The class never opens a connection itself, so do_connect only
 * reports the client's current state. The read methods check DataAvailable or Available first and
 * return 0, null or an empty string when nothing is waiting. One lock guards the client and the
 * stream. Text is decoded as UTF-8.
 */
using System;
using System.Text;
using System.Net.Sockets;


namespace GarlaFen
{
    public class ReaderWifi : ReaderConnection
    {
      TcpClient port; 

      NetworkStream stream;

      private object lock_obj = new Object();

      public ReaderWifi(TcpClient client)
      {
        port = client;
        // The stream is taken once here; TcpClient.GetStream throws if the client is not
        // connected.
        stream = port.GetStream();
      }

      protected override Encoding get_encoding()
      {
          return Encoding.UTF8;
      }

      public override bool Connected
      {
        get
        {
          lock(lock_obj)
            return port.Connected;
        }
      }

        public override string Name
        {
            // Every instance reports this same fixed name.
            get { return "WiFi Port"; }
        }


        public string Address
        {
            get 
            {
                lock (lock_obj)
                {
                    // Gives only the remote IP address, without the port number.
                    return ((System.Net.IPEndPoint)port.Client.RemoteEndPoint).Address.ToString(); 
                } 
            }
        }

        public override byte ReadByte()
      {
        try
        {
          lock (lock_obj)
          {
            byte c = 0;
            // With no data waiting this returns 0, which looks the same as a received zero byte.
            if (stream.DataAvailable)
              c = (byte)stream.ReadByte();
            return c;
          }
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("Receive Bytes error "+ ex.Message);
        }
        return 0;
      }

        public override byte[] ReceivedBytes(int length = -1)
      {
        try
        {
          lock (lock_obj)
          {
            if (!stream.DataAvailable)
              return null;
            // Clamps the request to what is available. For example, length 100 with 40 bytes
            // available reads 40, and a length of -1 reads all 40.
            if (length <= 0 || port.Available < length)
              length = port.Available;
            byte[] b = new byte[length];
            if (stream.DataAvailable && length>0)
            {
                // Read can return fewer bytes than requested, but the array is still returned at
                // its full size.
                if (stream.Read(b, 0, length) > 0)
                {
                  return b;
                }
            }
          }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("Receive Bytes error " + ex.Message);
        }
        return null;
      }

      public override int ReceivedLength()
      {
        try
        {
          lock (lock_obj)
          {

            return port.Available;

          }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("Receive Length error " + ex.Message);
          return -1;
        }
      }

      public override string ReceivedString(int length = -1)
      {
        try
        {
          lock (lock_obj)
          {
            // Uses the same clamping as ReceivedBytes, so a non-positive or too-large length reads
            // everything available.
            if (length <= 0 || port.Available < length)
            {
              length = port.Available;
            }
            if (length <= 0) 
              return "";
            byte[] b = new byte[length];
            stream.Read(b, 0, length);
            // Text is decoded with the UTF-8 that get_encoding reports, as Command decodes.
            return get_encoding().GetString(b);
          }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("Receive String error " + ex.Message);
        }
        return "";
      }

      protected override bool do_connect()
      {
        try
        {
          lock (lock_obj)
          {
            // Only reports whether the supplied client is connected; no new connection is made.
            return port.Connected;
          }
        }
        catch
        {
          return false;
        }
      }

      protected override bool do_disconnect()
      {
        lock (lock_obj)
        {
          // Returns the client's Connected state after Close.
          port.Close();
          return port.Connected;
        }
      }

      protected override bool do_send(byte[] tx , int offset, int length)
      {
        lock (lock_obj)
        {
          // Sending is refused when the client reports that it is not connected.
          if (!port.Connected)
          {
            System.Diagnostics.Debug.WriteLine("Connection not open");
            return false;
          }
          try
          {
            stream.Write(tx,offset,length);
          }
          catch (Exception ex)
          {
            System.Diagnostics.Debug.WriteLine("do_send error " + ex.Message);
            return false;
          }
          return true;
        }
      }
    }
}
