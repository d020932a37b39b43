/*
 * Base class for a monitored item, holding its title, its activation flag and its current
 * reachable status, which is never serialized. Derived classes supply OnActivate to start and stop
 * their own checks. The base class also holds an optional MAC address. A valid address fills a
 * Wake-on-LAN magic packet and enables the SendWOL command, which multicasts that packet from each
 * active network interface.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Input;
using System.Xml.Serialization;
using Valterex.MVVM;

namespace ServiceChecker
{
    public abstract class Target : ViewModelBase
    {
        private string _title;
        private bool _isChecked;
        private bool _isActivable;
        private string _macAddress;
        private byte[] _wolPacket;
        private bool _canSendWOL;
        private Command _sendWOL;

        /// <summary>
        /// Called with true to start checks and false to stop them; MainViewModel calls it on add,
        /// on remove and when IsActivable changes.
        /// </summary>
        public abstract void OnActivate(bool run);

        public Target() : base()
        {
            // Enabled by _canSendWOL, which the MACAddress setter recomputes.
            _sendWOL = new Command(OnSendWOL, () => _canSendWOL);
            // Standard Wake-on-LAN magic packet: 6 bytes of 0xFF followed by the 6-byte MAC
            // repeated 16 times, 6 + 96 = 102 bytes.
            _wolPacket = new byte[102];
            for (int i = 0; i < 6; i++)
            {
                _wolPacket[i] = 0xFF;
            }
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        [XmlIgnore]
        public bool IsChecked
        {
            get => _isChecked;
            // Only derived classes set the status; XmlIgnore keeps it out of the file, so it
            // starts false after loading.
            protected set => Set(ref _isChecked, value);
        }

        public bool IsActivable
        {
            get => _isActivable;
            set => Set(ref _isActivable, value);
        }

        public string MACAddress
        {
            get => _macAddress;
            set
            {
                Set(ref _macAddress, value);
                if (!string.IsNullOrEmpty(value))
                {
                    // Example: "00:11:22:33:44:55" and "00-11-22-33-44-55" both split into 6 hex
                    // parts.
                    var parts = value.Split(':', '-');
                    var bytes = new byte[parts.Length];
                    // The length test runs first, so TryParse never writes past the 6-byte array;
                    // All stops at the first part that is not a hex byte.
                    _canSendWOL = bytes.Length == 6 && parts.Select((s, i) => byte.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out bytes[i])).All(parsed => parsed);
                    if (_canSendWOL)
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            // Copies the MAC into offsets 6, 12, … 96; the packet body changes
                            // only when the address is valid.
                            Array.Copy(bytes, 0, _wolPacket, 6 + i * 6, 6);
                        }
                    }
                }
                // Raised after every set, so bound buttons re-query CanExecute.
                _sendWOL.RaiseCanExecuteChanged();
            }
        }

        public ICommand SendWOL => _sendWOL;

        private void OnSendWOL()
        {
            // Only interfaces that are up and not loopback are used.
            IPInterfaceProperties[] ipInterfaceProperties = NetworkInterface.GetAllNetworkInterfaces()
                                                                            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                                                                        n.OperationalStatus == OperationalStatus.Up)
                                                                            .Select(n => n.GetIPProperties())
                                                                            .ToArray();
            foreach (var item in ipInterfaceProperties)
            {
                foreach (var multicastAddress in item.MulticastAddresses.Select(i => i.Address))
                {
                    // 224.0.0.1 est l'IPV4 mutlicast pour les network devices
                    // ff02::1% est l'IPV6 multicast pour les network devices
                    // On fait en fonction du multicast.
                    if (multicastAddress.ToString().StartsWith("ff02::1%", StringComparison.OrdinalIgnoreCase))
                    {
                        var interfaceUnicastAddress = item.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetworkV6 && !u.Address.IsIPv6LinkLocal).FirstOrDefault();
                        // An interface without a global IPv6 address moves on to its remaining
                        // multicast groups.
                        if(interfaceUnicastAddress == null) { continue;  }
                        SendWakeOnLan(interfaceUnicastAddress.Address, multicastAddress);
                        // Leaving the inner loop limits each interface to at most one packet.
                        break;
                    }
                    else if (multicastAddress.ToString().Equals("224.0.0.1"))
                    {
                        // Takes the interface's first IPv4 address, but none when automatic
                        // private addressing is active on it.
                        var interfaceUnicastAddress = item.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork && !item.GetIPv4Properties().IsAutomaticPrivateAddressingActive).FirstOrDefault();
                        if (interfaceUnicastAddress != null)
                        {
                            SendWakeOnLan(interfaceUnicastAddress.Address, multicastAddress);
                            break;
                        }
                    }
                }
            }
        }
        int SendWakeOnLan(IPAddress localIpAddress, IPAddress multicastIpAddress)
        {
            // Binding to the interface's own address with port 0 makes the packet leave through
            // that interface from a system-chosen port.
            using (var client = new UdpClient(new IPEndPoint(localIpAddress, 0)))
            {
                // Sends the whole packet to the multicast group on UDP port 9 and returns the
                // number of bytes sent.
                return client.Send(_wolPacket, _wolPacket.Length, multicastIpAddress.ToString(), 9);
            }
        }
    }
}
