// Stands in for Iphlpapi.CNotifyAddrChange (a Windows IP Helper address-change notifier): wraps
// System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged. Start() begins listening;
// each address change raises AddrChangedEvent.
using System;
using System.Net.NetworkInformation;

namespace Iphlpapi
{
    public class CNotifyAddrChange
    {
        public event EventHandler AddrChangedEvent;
        private bool started;

        public void Start()
        {
            if (started) return;
            started = true;
            NetworkChange.NetworkAddressChanged += (s, e) => AddrChangedEvent?.Invoke(this, e);
        }
    }
}
