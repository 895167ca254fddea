/*
 * Implements ReaderConnection over a serial port. The constructor sets up the port as 8 data bits,
 * no parity, one stop bit, no handshake, 500 ms timeouts and CRLF line endings. If the named
 * encoding cannot be resolved, it uses UTF-8. Reads, writes, connect and disconnect on one
 * instance take the same lock, so calls from different threads run one at a time. Read and write
 * errors are caught and written to Debug output, and the methods return 0, null, -1, an empty
 * string or false instead. GetAllPortList is a separate static helper that scans the registry for
 * serial device entries and collects COM names.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;


namespace GarlaFen
{
  /// <summary>
  /// Serial communication interface for FDX-B reader.
  /// </summary>
  public abstract class ReaderSerial : ReaderConnection
  {
    /// <summary>
    /// Serial port object.
    /// </summary>
    SerialPort port;
    
    /// <summary>
    /// Lock object.
    /// </summary>
    private object mutex_lock = new object();


    /// <summary>
    /// Initializes a new instance of the <see cref="ReaderSerial" /> class.
    /// </summary>
    /// <param name="portName">The port name.</param>
    /// <param name="baud">The port speed.</param>
    /// <param name="encoding">The port encoding.</param>
    public ReaderSerial(string portName,int baud, string encoding) 
    {
      port                    = new System.IO.Ports.SerialPort(portName, baud, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
      port.NewLine            = "\r\n";
      port.DataBits           = 8;
      port.Handshake          = System.IO.Ports.Handshake.None;
      // A read or write that waits longer than 500 ms throws TimeoutException, which the methods
      // below catch and turn into their fallback values.
      port.ReadTimeout        = 500;
      port.WriteTimeout       = 500;
      // Makes the driver-side receive buffer 16384 bytes.
      port.ReadBufferSize     = 8192 * 2;
      try
      {
        // Encoding.GetEncoding throws for an unknown name, which sends control to the UTF-8
        // fallback.
        port.Encoding = Encoding.GetEncoding(encoding);
      }
      catch (Exception)
      {
        port.Encoding = Encoding.UTF8;
      }
    }


    /// <summary>
    /// Returns the encoding set in the constructor, which may be the UTF-8 fallback.
    /// </summary>
    protected override System.Text.Encoding get_encoding()
    {
      return port.Encoding;
    }


    /// <summary>
    /// Gets a value indicating whether interface is connected.
    /// </summary>
    public override bool Connected
    {
      get
      {
        lock (mutex_lock)
        {
          return port.IsOpen;
        }
      }
    }


    /// <summary>
    /// Gets the port name.
    /// </summary>
    public override string Name
    {
      get
      {
        lock (mutex_lock)
        {
          return port.PortName;
        }
      }
    }


    /// <summary>
    /// Reads a single byte from the serial port.
    /// </summary>
    /// <returns>The read byte; otherwise 0.</returns>
    public override byte ReadByte()
    {
      lock (mutex_lock)
      {
        try
        {
          // This blocks for up to ReadTimeout. On timeout or error the method returns 0, so a
          // received zero byte looks the same as a failure.
          return (byte)port.ReadByte();
        }
        catch(Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("Read Byte error " + ex.Message);
        }
        return 0;
      }
    }

    /// <summary>
    /// Gets the received bytes.
    /// </summary>
    /// <param name="length">The received length.</param>
    /// <returns>The received bytes or null</returns>
    public override byte[] ReceivedBytes(int length)
    {
      lock (mutex_lock)
      {
        try
        {
          // A length below 1 means "read everything currently buffered"; with nothing buffered the
          // request is for zero bytes and the method returns null.
          if(length < 1)
            length = port.BytesToRead;
          byte[] buffer = new byte[length];
          // Read can return fewer bytes than requested, but the whole buffer is still returned.
          // For example, if length is 10 and 4 bytes arrive, the result has 10 entries and the
          // last 6 are zero.
          if (port.Read(buffer, 0, length) > 0)
            return buffer;
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("Receive Bytes error " + ex.Message);
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the received length.
    /// </summary>
    /// <returns>The received length; otherwise -1.</returns>
    public override int ReceivedLength()
    {
      lock (mutex_lock)
      {
        try
        {
          return port.BytesToRead;
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("Receive Length error " + ex.Message);
          return -1;
        }
      }
    }

    /// <summary>
    /// Gets the received string.
    /// </summary>
    /// <param name="length">The received string length.</param>
    /// <returns>The received string; otherwise empty string.</returns>
    public override string ReceivedString(int length)
    {
      lock (mutex_lock)
      {
        try
        {
          // Reads only when strictly more than length bytes are buffered. With length 5 and
          // exactly 5 bytes waiting, the result is "". A length of 0 also gives "".
          if ((length > 0) && ( port.BytesToRead > length))
          {
            char[] buffer = new char[length];
            // The chars are decoded with the port's Encoding, while BytesToRead in the check above
            // counts raw bytes.
            port.Read(buffer, 0, length);
            return new string(buffer);
          }
          else if (length < 0)
          {
            // A negative length returns all buffered data decoded as text.
            return port.ReadExisting();
          }
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("Receive String error " + ex.Message);
        }
        return "";
      }
    }

    protected override bool do_connect()
    {
      lock (mutex_lock)
      {
        try
        {
          // An open port is closed first, so connecting always reopens it.
          if (port.IsOpen)
          {
            port.Close();
          }
        }
        catch
        {
          // If Close threw and the port is still open, the connect reports failure without trying
          // to open.
          if (port.IsOpen)
            return false;
        }
        try
        {
          port.Open();

        }
        catch (Exception ex)
        {
          // Open failures are only logged; the result below depends on IsOpen alone.
          System.Diagnostics.Debug.WriteLine(ex.Message);

        }

        if (port.IsOpen)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns false only when Close throws; an already closed port counts as success.
    /// </summary>
    protected override bool do_disconnect()
    {
      lock (mutex_lock)
      {
        try
        {
          if (port.IsOpen)
          {
            port.Close();
          }
        }
        catch
        {
          return false;
        }
        return true;
      }
    }

    protected override bool do_send(byte[] tx , int offset,int length)
    {
      lock (mutex_lock)
      {
        // Sending on a closed port is refused before any write is attempted.
        if (!port.IsOpen)
        {
          System.Diagnostics.Debug.WriteLine("connection not open");
          return false;
        }
        try
        {
          port.Write(tx, offset, length);


        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("do_send error " + ex.Message);
          return false;
        }
        return true;
      }
    }



    /// <summary>
    /// Adds COM port names from the registry's serial device map to listPort and then sorts the
    /// list. If defs is null, device names starting with Bth, Ser or Pro are excluded; otherwise
    /// only device names starting with an entry in defs are kept.
    /// </summary>
    public static void GetAllPortList(List<string> listPort, string[] defs = null)
    {
        RegistryKey rk = null;
        try
        {
      
            rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            // If the key does not exist, rk is null; the resulting exception is caught below and
            // the list stays unchanged.
            var names = rk.GetValueNames();
            foreach (var name in names)
            {
                string prefix = "";
                var subKey = rk.OpenSubKey((string)rk.GetValue(name));
                if (subKey != null) subKey.Close();
                rk.Flush();
                string port = (string)rk.GetValue(name);
                // A value name needs at least two backslashes to be used. For example,
                // "\Device\Serial0" has a backslash at index 0, and the rest, "Device\Serial0",
                // contains another one.
                int index = name.IndexOf("\\");
                if (index == -1) continue;
                string sub = name.Substring(index + 1);
                if (!sub.Contains("\\")) continue;
                // Takes the third backslash-separated segment as the device prefix; for
                // "\Device\Serial0" the split gives "", "Device" and "Serial0", so the prefix is
                // "Serial0".
                prefix = name.Split('\\')[2];
                bool keep = false;
                if (defs == null)
                {
                    if ((!prefix.StartsWith("Bth")) && (!prefix.StartsWith("Ser")) && (!prefix.StartsWith("Pro"))) keep = true;
                }
                else
                {
                    // An empty defs array keeps nothing.
                    foreach (var t in defs)
                        if (prefix.StartsWith(t))
                        {
                            keep = true;
                            break;
                        }
                }

                if (!keep) continue;
                if (port.StartsWith("COM"))
                {
                    // Only the digits after "COM" are kept, so "COM1x2" becomes "COM12".
                    char[] chars = port.Substring(3).ToCharArray();
                    port = "COM";
                    foreach (char c in chars)
                    {
                        if (Char.IsDigit(c))
                            port += c.ToString();
                    }
                    listPort.Add(port);
                }
            }
            // A plain string sort puts "COM10" before "COM2", and it also reorders any entries
            // already in the list. An exception during the scan skips this sort and leaves the
            // names added so far in the list.
            listPort.Sort();
        }
        catch { }
        finally { if (rk != null) rk.Close(); }
    }
  }
}
