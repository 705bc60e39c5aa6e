/*
 * Collects the IPv4 configuration of one named network adapter and grades it. Run looks the
 * adapter up by name and stores its MAC address, link state, speed, unicast addresses with masks,
 * gateways, DNS servers, DHCP flag and interface type in private properties, logging each value.
 * It then calls DetermineResultCode, which reads that same state to pick DIAG_OK, DIAG_WARNING or
 * DIAG_ERROR. Values that fail validation are logged but kept out of the lists, so grading sees
 * only accepted entries. Any exception during gathering is caught and turned into DIAG_ERROR.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;

namespace ModuleDiagnostic
{
    public class GatheringDiagnostic : GenericDiagnostic
    {
        /// <summary>
        /// Supplies the adapter name used for the lookup and the description that is logged as the
        /// device ID.
        /// </summary>
        private readonly NetworkDeviceInfo networkInfo;
        /// <summary>
        /// State written by Run and read only by DetermineResultCode, which therefore has to run
        /// after every value has been gathered.
        /// </summary>
        private string? PhysicalAddress { get; set; } = null;
        private bool IsUp { get; set; } = false;
        private long Speed { get; set; } = 0;
        private List<IPAddress> IPAddressList { get; set; } = new List<IPAddress> { };
        private List<IPAddress> GatewayList { get; set; } = new List<IPAddress> { };
        private List<IPAddress> DnsAddressesList { get; set; } = new List<IPAddress> { };
        private List<IPAddress> SubnetMaskList { get; set; } = new List<IPAddress> { };
        private bool IsDHCPEnabled { get; set; } = false;
        private string ConnectionType { get; set; } = "";
        private string NetConnectionID { get; set; } = "";

        public GatheringDiagnostic(NetworkDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Description = "Gathering diagnostic information about network interfaces.";
            Progress.Steps = 1;
            Name = nameof(GatheringDiagnostic);
            DisplayName = "Coleta de Informações de Rede";
            // Initialize the result with diagnostics information
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
            networkInfo = info;
        }

        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public override void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting Gathering Diagnostic");
            Result.AddMessage("Name: " + networkInfo.Name);
            Result.AddMessage("DeviceID: " + networkInfo.Description);

            // A cancellation found right after the log header returns without advancing progress
            // or finishing the result.
            if (IsCancelationRequested())
            {
                return;
            }
            try
            {
                // With no usable network at all, grading is skipped: the step is counted and the
                // result is finished as a warning here, which is why this path returns before the
                // shared finish at the end.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    Result.AddMessage("Network is not available.");
                    Result.SetWarningLogs("A rede não foi encontrada.");
                    Progress.CurrentStep++;
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    return;
                }

                // Matches the adapter by its exact Name and takes the first hit. A missing adapter
                // is reported with fail logs yet still finishes as DIAG_WARNING.
                NetworkInterface netInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == networkInfo.Name);

                if (netInterface == null)
                {
                    Result.AddMessage("Network interface not found.");
                    Result.SetFailLogs("A rede não foi encontrada.");
                    Progress.CurrentStep++;
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_WARNING);
                    return;
                }

                var macAddress = netInterface.GetPhysicalAddress().GetAddressBytes();
                // Each byte becomes two uppercase hex digits joined by colons, so bytes 00 1A 2B
                // 3C 4D 5E give 00:1A:2B:3C:4D:5E. An adapter with no hardware address yields an
                // empty string, which grading treats as an error.
                PhysicalAddress = string.Join(":", macAddress.Select(b => b.ToString("X2")));
                Result.AddMessage("Physical Address: " + PhysicalAddress);

                IsUp = netInterface.OperationalStatus == OperationalStatus.Up;
                Result.AddMessage($"Interface Is Up: {IsUp}");

                // NetworkInterface.Speed is reported in bits per second, and grading only tests
                // whether it is above zero.
                Speed = netInterface.Speed;
                Result.AddMessage($"Network Interface Speed: {Speed}");

                IPInterfaceProperties ipProperties = netInterface.GetIPProperties();

                // Only IPv4 unicast entries are considered. The address and its mask are validated
                // separately, so a valid address with an invalid mask is kept while the mask is
                // dropped.
                foreach (UnicastIPAddressInformation address in ipProperties.UnicastAddresses.Where(address => address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                {
                    if (Network.IsValidIPv4Address(address.Address))
                    {
                        IPAddressList.Add(address.Address);
                        Result.AddMessage($"IPv4 Address: {address.Address}");
                    }
                    else
                    {
                        Result.AddMessage($"Invalid IPv4 Address: {address.Address}");
                    }

                    if (Network.IsValidSubnetMask(address.IPv4Mask))
                    {
                        SubnetMaskList.Add(address.IPv4Mask);
                        Result.AddMessage($"Subnet Mask: {address.IPv4Mask}");
                    }
                    else
                    {
                        Result.AddMessage($"Invalid Subnet Mask: {address.IPv4Mask}");
                    }
                }

                // Gateways and DNS servers follow the same filter, validate and collect pattern,
                // IPv4 only.
                IEnumerable<GatewayIPAddressInformation> ipv4GatewayAddresses = ipProperties.GatewayAddresses.Where(address => address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

                foreach (GatewayIPAddressInformation addr in ipv4GatewayAddresses)
                {
                    if (Network.IsValidIPv4Address(addr.Address))
                    {
                        GatewayList.Add(addr.Address);
                        Result.AddMessage($"IPv4 Gateway Address: {addr.Address}");
                    }
                    else
                    {
                        Result.AddMessage($"Invalid IPv4 Gateway Address: {addr.Address}");
                    }
                }

                IEnumerable<IPAddress> ipv4DnsAddresses = ipProperties.DnsAddresses.Where(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

                foreach (IPAddress dns in ipv4DnsAddresses)
                {
                    if (Network.IsValidIPv4Address(dns))
                    {
                        DnsAddressesList.Add(dns);
                        Result.AddMessage($"IPv4 DNS Address: {dns}");
                    }
                    else
                    {
                        Result.AddMessage($"Invalid IPv4 DNS Address: {dns}");
                    }
                }

                // The DHCP flag and interface type are logged and stored but play no part in
                // DetermineResultCode.
                IsDHCPEnabled = ipProperties.GetIPv4Properties().IsDhcpEnabled;
                Result.AddMessage($"Is DHCP Enabled: {IsDHCPEnabled}");

                ConnectionType = netInterface.NetworkInterfaceType.ToString();
                Result.AddMessage("Connection Type: " + ConnectionType);

                DetermineResultCode();
            }

            catch (Exception e)
            {
                Result.AddMessage("Error gathering network information: " + e.Message);
                Result.SetFailLogs("Não foi possível obter informações da rede.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);

            }

            // Reached after both grading and the exception path; the early returns above advance
            // progress themselves.
            Progress.CurrentStep++;
            Result.Finish();
        }
        private void DetermineResultCode()
        {
            // Error criteria are checked first and warning criteria second, and every one is
            // evaluated, so each failing criterion is logged. At the end an error outranks a
            // warning, which outranks OK.
            bool errorCondition = false;
            bool warningCondition = false;
            bool hasAddedHeader = false;

            // Helper function to add a message with the header if not added yet
            void AddMessageWithHeader(string message)
            {
                if (!hasAddedHeader)
                {
                    Result.AddMessage("Criteria for current diagnostic result:");
                    hasAddedHeader = true;
                }
                Result.AddMessage(message);
            }

            if (string.IsNullOrEmpty(PhysicalAddress))
            {
                AddMessageWithHeader("- Physical address is missing.");
                errorCondition = true;
            }
            // Zero speed counts as an error only while the interface is up. When the interface is
            // down, the same message is logged again below as a warning instead.
            if (IsUp && !(Speed > 0))
            {
                AddMessageWithHeader("- Network interface speed is not obtained.");
                errorCondition = true;
            }
            // Run only adds addresses and masks that passed these same validators, so in practice
            // an empty list is what trips these two checks.
            if ((IPAddressList.Count == 0 || !IPAddressList.All(Network.IsValidIPv4Address)))
            {
                AddMessageWithHeader("- IP address is not obtained or invalid.");
                errorCondition = true;
            }
            if ((SubnetMaskList.Count == 0 || !SubnetMaskList.All(Network.IsValidSubnetMask)))
            {
                AddMessageWithHeader("- Subnet mask is not correct.");
                errorCondition = true;
            }

            // A down interface is only a warning, but the error checks above still fire on their
            // own, for example when it has no IPv4 address.
            if (!IsUp)
            {
                AddMessageWithHeader("- Network interface is not active.");
                warningCondition = true;
            }
            if (!IsUp && !(Speed > 0))
            {
                AddMessageWithHeader("- Network interface speed is not obtained.");
                warningCondition = true;
            }
            // Adds the user-facing warning whenever the interface is down, whatever its speed.
            if (!IsUp || (!IsUp && !(Speed > 0)))
                Result.SetWarningLogs("- A rede não foi encontrada.");
            if ((GatewayList.Count == 0 || !GatewayList.All(Network.IsValidIPv4Address)))
            {
                AddMessageWithHeader("- Gateway is not accessible or invalid.");
                warningCondition = true;
            }
            if ((DnsAddressesList.Count == 0 || !DnsAddressesList.All(Network.IsValidIPv4Address)))
            {
                AddMessageWithHeader("- DNS is not accessible or invalid.");
                warningCondition = true;
            }
            // One combined warning log covers a missing gateway and a missing DNS server alike.
            // Example: an up adapter at 100000000 bps with a valid address and mask but no gateway
            // logs only the gateway criterion and finishes as DIAG_WARNING.
            if (GatewayList.Count == 0 || !GatewayList.All(Network.IsValidIPv4Address) || DnsAddressesList.Count == 0 || !DnsAddressesList.All(Network.IsValidIPv4Address))
                Result.SetWarningLogs("- Problema ao acessar a rede.");

            if (errorCondition)
            {
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            else if (warningCondition)
            {
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_WARNING);
            }
            else
            {
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }

    }
}
