// Stand-in for DiscoveryIpv6.DiscoveryIpv6Client of the maker's IPv6 discovery library (used by
// 017 DiscoveryForm). The real client listens for drives announcing themselves on the IPv6
// network. This one reads the drives from a plain text file whose path the environment variable
// SECURITY_DISCOVERY_DEVICES gives, one drive a line (blank lines and lines starting with '#'
// skipped), fields separated by whitespace:
//   <ipv6 address%interface> <mac address> <device name> <commercial reference> <application> <software version>
// From Start to Stop, a background thread reads the file every two seconds, announces every
// drive listed (OnNotifyNewItemClbk, as drives re-announce themselves; a listener keeps one row per
// address) and then raises OnNotifyRefreshClbk. No file, or no setting, means no drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DiscoveryIpv6
{
    public class DiscoveryIpv6Client
    {
        private const string DevicesFileVariable = "SECURITY_DISCOVERY_DEVICES";
        private const int ScanPeriodMs = 2000;

        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread scanThread;

        public event EventHandler<DiscoveredItemEventArgs> OnNotifyNewItemClbk;

        public event EventHandler OnNotifyRefreshClbk;

        public void Start()
        {
            if (scanThread != null)
                return;
            stopEvent.Reset();
            scanThread = new Thread(Scan) { IsBackground = true, Name = "DiscoveryIpv6" };
            scanThread.Start();
        }

        public void Stop()
        {
            stopEvent.Set();
            if (scanThread != null && scanThread != Thread.CurrentThread)
                scanThread.Join(ScanPeriodMs);
            scanThread = null;
        }

        private void Scan()
        {
            do
            {
                foreach (DiscoveredItem item in ReadDevices())
                {
                    if (stopEvent.WaitOne(0))
                        return;
                    OnNotifyNewItemClbk?.Invoke(this, new DiscoveredItemEventArgs(item));
                }
                if (stopEvent.WaitOne(ScanPeriodMs))
                    return;
                OnNotifyRefreshClbk?.Invoke(this, EventArgs.Empty);
            }
            while (!stopEvent.WaitOne(0));
        }

        /// <summary>
        /// The drives listed in the file named by SECURITY_DISCOVERY_DEVICES; missing fields are
        /// left empty.
        /// </summary>
        private static List<DiscoveredItem> ReadDevices()
        {
            var items = new List<DiscoveredItem>();
            string path = Environment.GetEnvironmentVariable(DevicesFileVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return items;
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#"))
                    continue;
                string[] f = trimmed.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string Field(int i) => i < f.Length ? f[i] : string.Empty;
                items.Add(new DiscoveredItem(Field(0), Field(1), Field(2), Field(3), Field(4), Field(5)));
            }
            return items;
        }
    }
}
