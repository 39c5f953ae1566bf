// Stand-in for the OPOS device controls (POS.Devices interop): no OPOS control or cash drawer
// is on these machines.
using System;

namespace POS.Devices
{
    public interface OPOSCashDrawer
    {
        int ResultCode { get; }
        int ResultCodeExtended { get; }
        bool DeviceEnabled { get; set; }
        bool DrawerOpened { get; }
        int Open(string DeviceName);
        int ClaimDevice(int Timeout);
        int ReleaseDevice();
        int Close();
        int OpenDrawer();
        int WaitForDrawerClose(int BeepTimeout, int BeepFrequency, int BeepDuration, int BeepDelay);
    }

    public class OPOSCashDrawerClass : OposDevice, OPOSCashDrawer
    {
        private bool _opened;

        public bool DrawerOpened
        {
            get { Result(OposConstants.OPOS_SUCCESS); return _opened; }
        }

        public int OpenDrawer()
        {
            _opened = true;
            Console.Out.WriteLine("[cash drawer opened]");
            return Result(OposConstants.OPOS_SUCCESS);
        }

        /// <summary>
        /// No one is at the till here, so the drawer is closed at once.
        /// </summary>
        public int WaitForDrawerClose(int BeepTimeout, int BeepFrequency, int BeepDuration, int BeepDelay)
        {
            _opened = false;
            return Result(OposConstants.OPOS_SUCCESS);
        }
    }
}
