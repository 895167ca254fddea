// Stand-in for the Bluetooth radio library.
namespace InTheHand.Net.Bluetooth
{
    public class BluetoothRadio
    {
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothClient
    {
    }
}
