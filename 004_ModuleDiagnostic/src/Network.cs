using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ModuleDiagnostic
{
    /// <summary>
    /// IPv4 checks for the network diagnostics.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// The first IPv4 gateway of the interface with this name; null when it has none or there
        /// is no such interface.
        /// </summary>
        public static IPAddress? GetIPv4GatewayAddress(string interfaceName)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.Name == interfaceName)
                    .SelectMany(ni => ni.GetIPProperties().GatewayAddresses)
                    .Select(gateway => gateway.Address)
                    .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (NetworkInformationException)
            {
                return null;
            }
        }

        /// <summary>
        /// An IPv4 address other than 0.0.0.0.
        /// </summary>
        public static bool IsValidIPv4Address(IPAddress? address)
        {
            return address != null && address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.Any);
        }

        /// <summary>
        /// An IPv4 mask of one or more leading ones followed only by zeros, e.g. 255.255.255.0.
        /// </summary>
        public static bool IsValidSubnetMask(IPAddress mask)
        {
            if (mask.AddressFamily != AddressFamily.InterNetwork)
                return false;

            uint bits = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(mask.GetAddressBytes());
            uint hostBits = ~bits;
            return bits != 0 && (hostBits & (hostBits + 1)) == 0;
        }
    }
}
