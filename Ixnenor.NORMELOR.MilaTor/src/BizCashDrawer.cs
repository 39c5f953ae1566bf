/*
 * Wraps one OPOS cash drawer behind a shared instance from GetInstance. Initialize opens, claims
 * and enables the device. OpenDrawer pops the drawer, with or without waiting for it to be shut,
 * and Dispose disables, releases and closes it. Each step keeps its OPOS return in _lastRes and a
 * readable trace in _sysInfo, written to the log manager's Scale file when LogEnable is true.
 * Initialize must run first: ResultCode, ResultCodeExtended, both OpenDrawer overloads and Dispose
 * read through the drawer object it creates, which is null until then.
 */
namespace Ixnenor.NORMELOR.MilaTor
{
    using System;
    using POS.Devices;
    /// <summary>
    /// This class wraps the OPOS Class. It provides Ixnenor specified operations on the OPOSCashDrawer
    /// </summary>
    public class BizCashDrawer
    {
        #region Member Variable

        /// <summary>
        /// Logical device name handed to Open.
        /// </summary>
        private const String DEVICE_NAME = @"IxnenorCashDrawer1";

        private OPOSCashDrawer _Drawer;
        /// <summary>
        /// Return value of the latest OPOS method call; ResultCode instead reflects whatever the
        /// device touched last, including property reads and sets.
        /// </summary>
        private Int32 _lastRes;
        /// <summary>
        /// Trace text of the latest operation: Initialize builds it line by line, while the other
        /// methods overwrite it.
        /// </summary>
        private String _sysInfo = "New CashDrawer:";
        private Boolean _logEnable = true;
        /// <summary>
        /// Becomes true only when Initialize reaches a successful enable, and is cleared by
        /// Dispose.
        /// </summary>
        private Boolean _bInit = false;

        private LogManager _logManager;
        #endregion

        #region Prop. Result Code

        public Int32 ResultCode
        {
            get
            {
                return _Drawer.ResultCode;
            }
        }
        
        public Int32 ResultCodeExtended
        {
            get
            {
                return _Drawer.ResultCodeExtended;
            }
        }

        #endregion

        #region Porp. Last Result
        public Int32 LastResult
        {
            get
            {
                return _lastRes;
            }
        }
        #endregion

        #region Porp. System Info
        public String SysInfo
        {
            get
            {
                return _sysInfo;
            }
        }
        #endregion

        #region LogEnable和IsInit
        /// <summary>
        /// Enable/Disable Scale Log File.
        /// </summary>
        public Boolean LogEnable
        {
            set
            {
                _logEnable = value;
            }
            get
            {
                return _logEnable;
            }

        }
        /// <summary>
        /// 获得CashDrawer的Initial状态。
        /// </summary>
        public Boolean IsInit
        {
            get
            {
                return _bInit;
            }
        }
        #endregion Porp. LogEnable

        #region singleton模式
        private static BizCashDrawer instance = null;

        /// <summary>
        /// 获取类的实例 
        /// </summary>
        public static BizCashDrawer GetInstance()
        {
            // The object is created on the first call and returned to every later caller, so its
            // drawer, flags and trace are shared.
            if (instance == null)
            {
                instance = new BizCashDrawer();
            }
            return instance;
        }
        private BizCashDrawer() 
        {
            _logManager = LogManager.GetInstance();
        }
        #endregion  

        #region Initialize
        /// <summary>
        /// Initilize CashDrawer
        /// </summary>
        public Int32 Initialize()
        {           
            _Drawer = new OPOSCashDrawerClass();
            _lastRes = _Drawer.Open(DEVICE_NAME);
            // Assignment rather than append, so each Initialize starts a new trace.
            _sysInfo = "Open CashDrawer Logical Object:" + _Drawer.ResultCode.ToString() + "\n";
            // Open failed, so nothing has been claimed yet: it only logs and returns the status
            // code.
            if (_Drawer.ResultCode != OposConstants.OPOS_SUCCESS)
            {
                if (_logEnable)
                    _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                return _Drawer.ResultCode;
            }
            // Waits up to 1000 ms for exclusive access. On failure the opened device is closed
            // again and the claim's return value is returned.
            _lastRes = _Drawer.ClaimDevice(1000);
            _sysInfo = _sysInfo + "Claim CashDrawer:" + _Drawer.ResultCode.ToString() + "\n";
            if (_Drawer.ResultCode != OposConstants.OPOS_SUCCESS)
            {
                if (_logEnable)
                    _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
                _Drawer.Close();
                return _lastRes;
            }
            // Enabling is a property set, so its outcome can only be read from ResultCode.
            _Drawer.DeviceEnabled = true;
            _sysInfo = _sysInfo + "Enable CashDrawer:" + _Drawer.ResultCode.ToString() + "\n";
            // On both the success and the enable-failure paths, the full three-line trace is
            // logged here, before the outcome is checked.
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            if (_Drawer.ResultCode == OposConstants.OPOS_SUCCESS)
            {
                _bInit = true;
            }
            else
            {
                // A drawer that cannot be enabled is released and closed for other users.
                _lastRes = _Drawer.ResultCode;
                _Drawer.ReleaseDevice();
                _Drawer.Close();
                return _lastRes;
            }
            // Reached only after a successful enable, so this returns OPOS_SUCCESS.
            return _Drawer.ResultCode;
            
        }
        #endregion

        #region Open CashDrawer
        /// <summary>
        /// Open Cash Drawer. This method will not wait until the drawer is closed.
        /// </summary>
        public Int32 OpenDrawer()
        {
            // If the drawer already reports open, no command is sent and the result is the status
            // of that DrawerOpened read.
            if (!_Drawer.DrawerOpened)
            {
                _sysInfo = "Open Drawer" + _Drawer.ResultCode.ToString() + "\n";
                // Returns as soon as the open command is issued. _lastRes keeps this call's
                // return, while the method returns ResultCode.
                _lastRes = _Drawer.OpenDrawer();
            }
            else
            {
                _sysInfo = "Drawer is open";
            }
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            return _Drawer.ResultCode;
        }

        /// <summary>
        /// Open CashDrawer. 
        /// </summary>
        public Int32 OpenDrawer(Int32 beepTimeout, Int32 beepFrequency, Int32 beepDuration, Int32 beepDelay)
        {
            if (!_Drawer.DrawerOpened)
            {
                _sysInfo = "Open Drawer" + _Drawer.ResultCode.ToString() + "\n";
                _lastRes = _Drawer.OpenDrawer();
                // The wait happens only if the open succeeded. The four beep values go unchanged
                // to WaitForDrawerClose, which blocks until the drawer is shut.
                if (_lastRes == OposConstants.OPOS_SUCCESS)
                    _lastRes = _Drawer.WaitForDrawerClose(beepTimeout, beepFrequency, beepDuration, beepDelay);
            }
            else
            {
                _sysInfo = "Drawer is open";
            }
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            // Reflects the last device call: the wait, the open when it failed, or the
            // DrawerOpened read when the drawer was already open.
            return _Drawer.ResultCode;
        }
        #endregion

        #region Release Device
        /// <summary>
        /// Release Cash Drawer
        /// </summary>
        public void Dispose()
        {
            // IsInit is cleared first. The control object is kept, and a later Initialize builds a
            // new one; _lastRes ends up holding Close's return.
            _bInit = false;
            _Drawer.DeviceEnabled = false;
            _Drawer.ReleaseDevice();
            _lastRes = _Drawer.Close();
        }
        #endregion
    }
}
