/*
 * Drives one OPOS scale through a shared instance from GetInstance. Initilize opens, claims and
 * enables the device; after that, weight, tare, zero and unit price are read or set through it,
 * and Dispose disables, releases and closes it. Weight, unit and tare can also be taken from a
 * status string fetched with DirectIO and split on "|" by Utility.Split, with the nested enum
 * giving each field's position. Tare and zero figures can be stored as strings under
 * HKEY_LOCAL_MACHINE, apart from the device. Each step leaves its OPOS result in _lastRes and a
 * trace in _sysInfo, logged to the Scale log file when LogEnable is true. Product is a read-only
 * record of item attributes.
 */
using System;
using POS.Devices;
using Microsoft.Win32;
using System.Collections.Generic;

namespace Ixnenor.NORMELOR.MilaTor
{
    /// <summary>
    /// Ixnenor的Scale类,用于对Scale完成称重、初始化、置零、去皮等
    /// </summary>
	public class BizScale
	{
		/// <summary>
		/// Logical device name handed to Open.
		/// </summary>
		private const String DEVICE_NAME = @"IxnenorScale1";
		/// <summary>
		/// Registry subkeys under HKEY_LOCAL_MACHINE and the value names for the stored tare and
		/// zero; both values are kept as strings.
		/// </summary>
		private const String TARE_REG_KEY = @"software\ixnenor\posscale\tare";
		private const String TARE_REG_KEY_NAME = @"tare";
		private const String ZERO_REG_KEY = @"software\ixnenor\posscale\zero";
		private const String ZERO_REG_KEY_NAME = @"zero";

		private OPOSScale _scale;
		private Int32 _lastRes;
		private String _sysInfo = "New Scale:";
		/// <summary>
		/// Logging starts off for the scale, unlike the cash drawer.
		/// </summary>
		private Boolean _logEnable = false;
		private Boolean _bInit = false;	
		
		private LogManager _logManager;
		/// <summary>
		/// Live status of the last device access. It is the way to check calls such as SetPrice and
		/// ZeroScale, which return nothing.
		/// </summary>
		public Int32 ResultCode
		{
			get
			{
				return _scale.ResultCode;
			}
		}
		
		public Int32 ResultCodeExtended
		{
			get
			{
				return _scale.ResultCodeExtended;
			}
		}

		public Int32 LastResult
		{
			get
			{
				return _lastRes;
			}
		}

		public String SysInfo
		{
			get
			{
				return _sysInfo;
			}
		}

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

		public Boolean IsInit
		{
			get
			{
				return _bInit;
			}
		}

		/// <summary>
		/// Passed straight to the device's ZeroValid property, so it needs Initilize first, like
		/// every device-backed member.
		/// </summary>
		public Boolean ZeroValid
		{
			set
			{
				_scale.ZeroValid = value;
			}
			get
			{
				return _scale.ZeroValid;
            }
		}

		public Int32 LiveWeight
		{
			get
			{
				Int32 retVal = _scale.ScaleLiveWeight;
				// A failed live-weight read comes back as 0, so a real zero and a failure look
				// alike; ResultCode tells them apart.
				if(_scale.ResultCode != OposConstants.OPOS_SUCCESS)
					retVal = 0;
				return retVal;
			}
		}

		public Int32 Tare
		{
			set 
			{
				// Writes through to the device. The trace text reads "Get tare" even for this
				// setter.
				_scale.TareWeight = value;
				_sysInfo = "Get tare:" + _scale.ResultCode.ToString();
				if(_logEnable) _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
			}

			get
			{
				// Before TareWeight is read, the getter sets a unit price and takes a blocking
				// reading through ReadWeight, which can wait up to 5000 ms. The reading itself is
				// discarded.
				_scale.UnitPrice= 12.34M;
				ReadWeight();
				Int32 retVal = _scale.TareWeight;
				_sysInfo = "Get tare:" + _scale.ResultCode.ToString() + " Tare =" + retVal.ToString() + "g";
				if(_logEnable) _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
				return retVal;
			}
		}
		
		public Double RegistryTare
		{
			set
			{
				RegistryKey topKey;
				RegistryKey tareKey;
				//创建Key
				topKey = Registry.LocalMachine.CreateSubKey(TARE_REG_KEY);
				// CreateSubKey makes sure the key exists; the key is then opened again with write
				// access for SetValue.
				tareKey = Registry.LocalMachine.OpenSubKey(TARE_REG_KEY, true);
				tareKey.SetValue(TARE_REG_KEY_NAME, value.ToString(), RegistryValueKind.String);
				tareKey.Close();
				topKey.Close();
				Registry.LocalMachine.Close();
			}
			get
			{
				Double retVal = 0.0;
				try
				{
					RegistryKey topKey;
					RegistryKey tareKey;
					// The getter also creates the key when it is absent, so a first read returns
					// the default "0", that is 0.0.
					topKey = Registry.LocalMachine.CreateSubKey(TARE_REG_KEY);
					tareKey = Registry.LocalMachine.OpenSubKey(TARE_REG_KEY);
					retVal = Convert.ToDouble(tareKey.GetValue(TARE_REG_KEY_NAME, "0").ToString());
					tareKey.Close();
					topKey.Close();
				}
				catch(Exception ex)
				{
					throw ex;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Same pattern as RegistryTare, using the zero key and value name.
		/// </summary>
		public Double RegistryZero
		{
			set
			{
				RegistryKey topKey;
				RegistryKey zeroKey;
				//创建Key
				topKey = Registry.LocalMachine.CreateSubKey(ZERO_REG_KEY);
				zeroKey = Registry.LocalMachine.OpenSubKey(ZERO_REG_KEY, true);
				zeroKey.SetValue(ZERO_REG_KEY_NAME, value.ToString(), RegistryValueKind.String);
				zeroKey.Close();
				topKey.Close();
				Registry.LocalMachine.Close();
			}
			get
			{
				Double retVal = 0.0;
				try
				{
					RegistryKey topKey;
					RegistryKey zeroKey;
					topKey = Registry.LocalMachine.CreateSubKey(ZERO_REG_KEY);
					zeroKey = Registry.LocalMachine.OpenSubKey(ZERO_REG_KEY);
					retVal = Convert.ToDouble(zeroKey.GetValue(ZERO_REG_KEY_NAME, "0").ToString());
					zeroKey.Close();
					topKey.Close();
				}
				catch(Exception ex)
				{
					throw ex;
				}
				return retVal;
			}
		}

        /// <summary>
        /// 静态成员
        /// </summary>
		private static BizScale instance = null;

		private BizScale()
		{
			_logManager = LogManager.GetInstance();
		}

        /// <summary>
        /// 用该方法获取该类的实例
        /// </summary>
        /// <returns>返回BizScale的实例</returns>
		public static BizScale GetInstance()
		{
			// The object is created on the first call and shared by every later caller, together
			// with its scale, flags and trace.
			if(instance == null)
			{
				instance = new BizScale();
            }
			return instance;
		}

        /// <summary>
        /// 用于初始化Scale 设备，并Claim Scale
        /// </summary>
		public void Initilize()
		{
				// If Open or Claim fails, this returns early and IsInit stays false; a failed claim
				// first closes the opened scale. _sysInfo gathers one line per step after the
				// initial "New Scale:".
				_scale = new POS.Devices.OPOSScaleClass();
				// Open's return goes to _lastRes, but success is judged by ResultCode.
				_lastRes = _scale.Open(DEVICE_NAME);
				_sysInfo = _sysInfo + "Open Scale:" + _scale.ResultCode.ToString() + "\n";
				if(_scale.ResultCode != OposConstants.OPOS_SUCCESS)
				{
					if(_logEnable) 
						_logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
					return;
				}
				
				// Waits up to 500 ms for exclusive access.
				_lastRes = _scale.ClaimDevice(500);
				_sysInfo = _sysInfo + "Claim Scale:" + _scale.ResultCode.ToString() + "\n";
				if(_scale.ResultCode != OposConstants.OPOS_SUCCESS)
				{
					if(_logEnable) 
						_logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
					_scale.Close();
					return;
				}
				
				// Neither the enable nor the DirectIO call is checked: once the claim succeeds,
				// IsInit becomes true whatever they report.
				_scale.DeviceEnabled = true;
				String biObj= "";
				Int32 biSize = 1000;
				// Command 17 is sent with an empty string and a size of 1000. Its reply is not
				// used; only its status is traced.
				_lastRes = _scale.DirectIO(17, ref biSize, ref biObj);
				_sysInfo = _sysInfo + "DirectIO Scale:" + _scale.ResultCode.ToString() + "\n";
				if(_logEnable) _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);

				_bInit = true;
		}

        /// <summary>
        /// 用于设置Scale 的单价
        /// </summary>
        /// <param name="price">单价(元/Kg)</param>
		public void SetPrice(Double price)
		{
			_sysInfo = "";
			// Convert.ToDecimal throws OverflowException for NaN, infinities or values beyond
			// decimal's range, before the device is touched.
			_scale.UnitPrice = Convert.ToDecimal(price);
			_sysInfo = "Set Price: " + _scale.ResultCode.ToString();
			if(_logEnable) 
				_logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
		}
		
        /// <summary>
        /// 用于获取Scale 的称重信息
        /// </summary>
        /// <returns>重量(g)</returns>
		public Int32 ReadWeight()
		{
			Int32 weight = 0;
			// Blocks for up to 5000 ms. Any non-success result, a timeout included, gives the
			// sentinel -9999, and the code stays in LastResult.
			_lastRes = _scale.ReadWeight(out weight, 5000);
			if(_lastRes == OposConstants.OPOS_SUCCESS)
				return weight;
			else
				return -9999;
		}

        /// <summary>
        /// 用于Scale 置零
        /// </summary>
		public void ZeroScale()
		{
			// The return goes only to LastResult, because the method returns nothing.
			_lastRes = _scale.ZeroScale();
			_sysInfo = "Set Zero: " + _scale.ResultCode.ToString();
			if(_logEnable)
				_logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
		}

        /// <summary>
        /// 获取Scale的系统状态
        /// </summary>
        /// <returns>返回一个包含Scale的系统状态的字符串，用"|"符号分隔</returns>
		private String GetCurrentScaleStatus()
		{
			Int32 nSize = 1000;
			String strObj = "";
			// Command 800 fills strObj with the status text, starting from an empty string and a
			// size of 1000. The text is returned whatever the call's result, which stays only in
			// _lastRes.
			_lastRes = _scale.DirectIO(800, ref nSize, ref strObj);
			_sysInfo = "GetCurrentScaleStatus:" + strObj;
            if (_logEnable) _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
			
			return strObj;
		}

        /// <summary>
        /// Picks one field of the status string by the enum's numeric position. For "1|0|150|1200",
        /// WEIGHT (3) gives 1200 and TARE (2) gives 150. Split drops blank fields, so "1||150|1200"
        /// yields three items: WEIGHT then falls outside the list and gives 0, and TARE reads 1200.
        /// </summary>
        private decimal GetCurrentScaleStatusValue(ScaleCurrentStatusIndex idx)
        {
            String status = GetCurrentScaleStatus();
            List<String> wtArr = new List<String>();
            Decimal value = 0.00M;
            Utility.Split(wtArr, status, "|");
            Int32 iIdx = (Int32)idx;
            // iIdx + 1 <= Count keeps the index in range, so a short or empty status gives 0.
            if ((iIdx + 1) <= wtArr.Count)
            {
                // Parses with the current culture and throws FormatException for a non-numeric
                // field.
                value = Convert.ToDecimal(wtArr[iIdx]);
            }
            return value;
        }

        /// <summary>
        /// 获取Scale当前秤盘的重量
        /// </summary>
        /// <returns>重量</returns>
        public Decimal GetCurrentWeight()
        {
            Decimal weight = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.WEIGHT);
            // _sysInfo still holds the status line that GetCurrentScaleStatus already logged, so
            // this writes it again; the unit and tare getters below do the same.
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            return weight;
        }

        /// <summary>
        /// 获取Scale当前秤盘重量的计量单位
        /// </summary>
        /// <returns>计量单位，0：克（g），1：盎司（oz), 2：英镑（lb)</returns>
        public Decimal GetCurrentWeightUnit()
        {
            Decimal unit = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.WEIGHT_UNIT);
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            return unit;
        }

        /// <summary>
        /// 获取Scale当前的去皮重量
        /// </summary>
        public Decimal GetCurrentTare()
        {
            Decimal tare = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.TARE);
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
            return tare;
        }

        /// <summary>
        /// Scale当前状态字符串中各值的位置
        /// </summary>
        public enum ScaleCurrentStatusIndex : int
        {
            /// <summary>
            /// Zero-based positions of the fields in the "|"-separated status text, used directly
            /// as list indexes.
            /// </summary>
            STATE = 0,
            WEIGHT_UNIT = 1,
            TARE = 2,
            WEIGHT = 3
        }

        /// <summary>
        /// 用于释放Scale设备
        /// </summary>
		public void Dispose()
		{
			try
			{
				// IsInit is cleared before any device call, so it reads false even if the release
				// or close then throws.
				_bInit = false; 
				_scale.DeviceEnabled = false;
				_lastRes = _scale.ReleaseDevice();
				_sysInfo = "Release Device:" + _scale.ResultCode.ToString();
				if(_logEnable) _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
				// Close runs after the release. Both results are traced separately, and _lastRes
				// ends up holding Close's return.
				_lastRes = _scale.Close();
				_sysInfo = "Close Scale:" + _scale.ResultCode.ToString();
				if(_logEnable) _logManager.WriteLog(LogManager.LogFile.Scale, _sysInfo);
			}
			catch(Exception ex)
			{
                throw ex;
            }
		}
        
    }

    /// <summary>
    /// 商品数据结构，用于描述Ixnenor商品的属性
    /// </summary>
	public struct Product
	{
		//Ixnenor优先定义的属性 
		private String _code;
		private String _name;
		private String _sName;
		private String _barcode;
		private String _depNo;
		private String _nUnit;
		private String _spec;
		private String _prodAdr;
		private String _supCode;
		private Double _weight;
		private Double _unitPrice;
		private String _storeName;
		private String _packageDate;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="product_code">商品代码</param>
        /// <param name="product_name">商品名称</param>
        /// <param name="product_short_name">商品短名</param>
        /// <param name="barcode">商品条码</param>
        /// <param name="dept_no">商品类别</param>
        /// <param name="nUnit">计量单位</param>
        /// <param name="spec">规格</param>
        /// <param name="prod_addres">生产地</param>
        /// <param name="supplier_code">供应商代码</param>
        /// <param name="weight">重量</param>
        /// <param name="price">价格</param>
        /// <param name="store_name">存储方式</param>
        /// <param name="package_date">包装日期</param>
        public Product(String product_code, String product_name, String product_short_name, String barcode, String dept_no, String nUnit, String spec, String prod_addres, String supplier_code, Double weight, Double price, String store_name, String package_date)
        {
            // Fields are set only here, and the properties expose no setters. default(Product)
            // leaves every string null and both numbers 0.
            _code = product_code;
            _name = product_name;
            _sName = product_short_name;
            _barcode = barcode;
            _depNo = dept_no;
            _nUnit = nUnit;
            _spec = spec;
            _prodAdr = prod_addres;
            _supCode = supplier_code;
            _weight = weight;
            _unitPrice = price;
            _storeName = store_name;
            _packageDate = package_date;
        }

        /// <summary>
        /// 商品代码
        /// </summary>
        public String ProdCode
        {
            get { return _code; }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public String ProdName
        {
            get { return _name; }
        }

        /// <summary>
        /// 商品短名
        /// </summary>
        public String ShortName
        {
            get { return _sName; }
        }

        /// <summary>
        /// 商品条码
        /// </summary>
        public String BarCode
        {
            get { return _barcode; }
        }

        /// <summary>
        /// 商品类别
        /// </summary>
        public String DepNo
        {
            get { return _depNo; }
        }

        /// <summary>
        /// 计量单位
        /// </summary>
        public String nUnit
        {
            get { return _nUnit; }
        }

        /// <summary>
        /// 规格
        /// </summary>
        public String Spec
        {
            get { return _spec; }
        }

        /// <summary>
        /// 生产地址
        /// </summary>
        public String ProdAdr
        {
            get { return _prodAdr; }
        }

        /// <summary>
        /// 供应商代码
        /// </summary>
        public String SupCode
        {
            get { return _supCode; }
        }

        /// <summary>
        /// 重量, 通常在OPOSScale中使用
        /// </summary>
        public Double Weight
        {
            get { return _weight; }
        }

        /// <summary>
        /// 价格, 通常在OPOSScale中使用
        /// </summary>
        public Double UnitPrice
        {
            get { return _unitPrice; }
        }

        /// <summary>
        /// 存储方式
        /// </summary>
        public String StoreName
        {
            get { return _storeName; }
        }

        /// <summary>
        /// 包装日期
        /// </summary>
        public String PackageDate
        {
            get { return _packageDate; }
        }
    }
}
