/*
 * Carries a connected TCP client and a device name as event data.
 */
using System;
using System.Net.Sockets;

namespace GarlaFen
{
  public class DeviceDiscoverdEventArgs : EventArgs
  {
    public DeviceDiscoverdEventArgs()
    {
    }

    public TcpClient Client { get; set; }

    public string DeviceName { get; set; }
  }
}
