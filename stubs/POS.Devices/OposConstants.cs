// Stand-in for the OPOS device controls (POS.Devices interop): no OPOS control or device is on
// these machines. Written from what BizScale, BizPrinter and BizCashDrawer call.
using System.Collections.Generic;

namespace POS.Devices
{
    /// <summary>
    /// OPOS result codes that the stand-in answers with.
    /// </summary>
    public static class OposConstants
    {
        public const int OPOS_SUCCESS = 0;
        public const int OPOS_E_CLAIMED = 102;
        public const int OPOS_E_ILLEGAL = 106;
        public const int OPOS_E_TIMEOUT = 112;
    }

    /// <summary>
    /// POS printer constants: the standard OPOS values, and numbers of the stand-in's own for the
    /// vendor DirectIO commands.
    /// </summary>
    public enum OPOSPOSPrinterConstants
    {
        OPOS_SUCCESS = 0,
        OPOS_CH_EXTERNAL = 2,
        OPOS_PN_RECEIPT = 2,
        OPOS_PM_LABEL = 1,
        OPOS_PM_PRINT = 2,
        OPOS_PM_STANDARD = 3,
        OPOS_BM_NORMAL = -11,
        OPOS_BC_CENTER = -2,
        OPOS_PBC_CENTER = -2,
        OPOS_BC_NONE = -11,
        OPOS_BC_TEXT_BELOW = -13,
        OPOS_BCS_QRCODE = 204,
        OPOS_TP_TRANSACTION = 11,
        OPOS_DO_FEED = 1001,
        OPOS_DO_PRINT_LEARNING_MODE = 1002,
        OPOS_DO_CHANGE_LOADER_TYPE = 1003,
        OPOS_DO_EJECT_PAMETER = 1004,
        OPOS_DO_GET_TEMPERATURE = 1005,
        OPOS_DO_LOAD_LAYOUT = 1006,
        OPOS_DO_GET_FIELDS = 1007,
        OPOS_DO_GET_MAX_LINE = 1008
    }

    /// <summary>
    /// The life cycle that every OPOS control shares: each call leaves its code in ResultCode.
    /// A device is claimed by one control at a time.
    /// </summary>
    public abstract class OposDevice
    {
        private static readonly HashSet<string> ClaimedDevices = new HashSet<string>();
        private string _deviceName;
        private bool _claimed;
        private bool _enabled;

        public int ResultCode { get; private set; }
        public int ResultCodeExtended { get { return 0; } }
        protected bool IsOpen { get; private set; }

        public bool DeviceEnabled
        {
            get { return _enabled; }
            set { _enabled = value; Result(OposConstants.OPOS_SUCCESS); }
        }

        public int Open(string DeviceName)
        {
            IsOpen = true;
            _deviceName = DeviceName;
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int ClaimDevice(int Timeout)
        {
            if (!_claimed && !ClaimedDevices.Add(_deviceName))
                return Result(OposConstants.OPOS_E_CLAIMED);
            _claimed = true;
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int ReleaseDevice()
        {
            if (_claimed)
                ClaimedDevices.Remove(_deviceName);
            _claimed = false;
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int Close()
        {
            ReleaseDevice();
            _enabled = IsOpen = false;
            return Result(OposConstants.OPOS_SUCCESS);
        }

        protected int Result(int code)
        {
            ResultCode = code;
            return code;
        }
    }
}
