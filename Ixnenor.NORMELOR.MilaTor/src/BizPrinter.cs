/*
 * Wraps a single OPOS receipt/label printer behind one shared instance, which callers get from
 * GetInstance and must Initialize before any other printer call. Initialize opens, claims and
 * enables the device, and ClosePrinter undoes those steps in reverse. Receipt text is either
 * printed at once or collected in a buffer with font prefixes and sent as one job by BeginPrint.
 * Label printing is a two-step flow: LoadLabelLayout sends a layout and stores the field ids the
 * device reports, then PrintLabel fills those fields from a Product in label page mode and prints
 * the page. Most steps record a status line in _sysInfo and write it to the printer log when
 * logging is enabled.
 */
using System;
using System.Collections;
using System.Text;

using POS.Devices;

namespace Ixnenor.NORMELOR.MilaTor
{
  public class BizPrinter
  {
    /// <summary>
    /// Values are sent unchanged to the device as the integer argument of the loader-type DirectIO
    /// in SelectPaper.
    /// </summary>
    public enum Paper
    {
      TICKET = 1,
      LABLE  = 2
    }

    private OPOSPOSPrinter _printer;
    /// <summary>
    /// Return value of the last device call that assigned it; calls that ignore their return value
    /// leave it unchanged, so it can be older than ResultCode.
    /// </summary>
    private int            _lastRes;
    /// <summary>
    /// Comma-separated field ids reported by the device after a layout load, for example "1,5,7";
    /// PrintLabel refuses to run while it is null or blank.
    /// </summary>
    private string         _elements;
    /// <summary>
    /// Status text of the most recent operation, read through SysInfo; most methods overwrite it,
    /// while Initialize appends one line per step.
    /// </summary>
    private string         _sysInfo;
    private bool           _logEnable;
    private LogManager     _logManager;
    /// <summary>
    /// Buffer of prefixed text lines, created by Initialize and emptied by BeginPrint or
    /// ClearPrePrintBuffer.
    /// </summary>
    private StringBuilder  _preText;

    private static BizPrinter instance;

    private BizPrinter()
    {
      _sysInfo = "";
      _logEnable = true;
      _logManager = LogManager.GetInstance();
    }

    public static BizPrinter GetInstance()
    {
      // Created on first call and returned unchanged after that, so all callers share one device
      // handle and one text buffer.
      if (instance == null)
        instance = new BizPrinter();
      return instance;
    }

    public int ResultCode      { get { return _printer.ResultCode;         } }
    public int ResultCodeExtended { get { return _printer.ResultCodeExtended; } }
    public string ErrorString  { get { return _printer.ErrorString;         } }
    public int LastResult      { get { return _lastRes;                    } }
    public string SysInfo      { get { return _sysInfo;                    } }
    public bool LogEnable      { get { return _logEnable;     }
                                 set {      _logEnable = value; } }
    public bool DeviceEnabled
    {
      get
      {
        // Guards the case where Initialize has not run yet, so this property, unlike the others,
        // does not throw before initialization.
        if( _printer == null )
          return false;

        return _printer.DeviceEnabled;
      }
    }

    public void Initialize()
    {
        // _preText is created here too, so the buffer methods throw a NullReferenceException if
        // they are called before Initialize.
        _printer = new OPOSPOSPrinterClass();
        _preText = new StringBuilder();
        _lastRes = _printer.Open("IxnenorPOSPrinter1");
        _sysInfo = "Open Printer:" + _printer.ResultCode + "\n";
        if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
        {
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            return ;
        }

        // The claim timeout is in milliseconds; claiming is only tried after Open succeeded.
        _lastRes = _printer.ClaimDevice(1000);
        _sysInfo += "Claim Printer:" + _printer.ResultCode + "\n";
        if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
        {
            if (_logEnable)
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            // A failed claim closes the device again, leaving it closed and DeviceEnabled false.
            _printer.Close();
            return ;
        }

        if (_logEnable)
            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
        // Enabling comes last, so the device is only enabled after both open and claim have
        // succeeded.
        _printer.DeviceEnabled = true;
    }

    public void CheckHealth()
    {
      // Only _lastRes is updated; the health text is not read here.
      _lastRes = _printer.CheckHealth(
          (int)OPOSPOSPrinterConstants.OPOS_CH_EXTERNAL);
    }

    public void PrintNormal(string PrintTxt)
    {
        _printer.PageModePrint((int)OPOSPOSPrinterConstants.OPOS_PM_STANDARD);
        _lastRes = _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT,
                      PrintTxt);
    }

    public void PrinterFeed()
    {
      int    io_1 = 0;
      string io_2 = "";
      // The result is ignored and neither _lastRes nor _sysInfo changes.
      _printer.DirectIO((int)OPOSPOSPrinterConstants.OPOS_DO_FEED, ref io_1, ref io_2);
    }

    public void ClosePrinter()
    {
      _printer.DeviceEnabled = false;
      //exit the device-claimed state
      _printer.ReleaseDevice();
      // _sysInfo is reset rather than appended, so it holds only the close-time messages.
      _sysInfo = "Release Printer:" + _printer.ResultCode + "\n";
      if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
      {
          if (_logEnable)
              _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
          // If the release fails, Close is skipped and the device stays open.
          return;
      }
      //close the printer device
      _lastRes = _printer.Close();

      _sysInfo = "Close printer:" + _printer.ResultCode + "\n";
      if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
      {
          if (_logEnable)
            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      }
    }

    /// <summary>
    /// Print text by the given font size
    /// </summary>
    /// <param name="str">the text to be printed</param>
    /// <param name="FontSize">the size of the font 35，42，45</param>
    /// <returns>int</returns>
    public int PrintText(string str, int FontSize)
    {
        // Prints at once; the return value is always 0 whatever the device reports, so check
        // ResultCode for errors.
        _printer.PageModePrint((int)OPOSPOSPrinterConstants.OPOS_PM_STANDARD);
        _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, GetPrefix(FontSize) + str + "\r");
        return 0;
    }

    /// <summary>
    /// Despite its name, this overload only appends a line to the buffer, ending it with a carriage
    /// return; nothing reaches the device until BeginPrint.
    /// </summary>
    public unsafe int PrintText(byte* pByte, int FontSize)
    {
      _sysInfo = "CSharp PrintText() is being called: FontSize:" + FontSize;
      if (_logEnable) _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      if (pByte == null)
        return -1; 
      // Sizes outside 35–45 fall back to 42, e.g. 50 becomes 42, while 40 stays 40.
      if (FontSize < 35 || FontSize > 45)
        FontSize = 42;

      _preText.Append(GetPrefix(FontSize) + ConvertBytePointerToString(pByte) + "\r");
      _sysInfo = "CSharp PrintText():  " + _preText.ToString();
      if (_logEnable) _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      return 0;
    }

    /// <summary>
    /// Reads bytes up to the first zero byte, so the pointer must refer to a zero-terminated
    /// buffer; e.g. 0x41 0x42 0x00 gives "AB". The bytes are decoded with Encoding.Default, so the
    /// result depends on the runtime's default encoding.
    /// </summary>
    private unsafe string ConvertBytePointerToString(byte* pByte)
    {
      string str = "";
      if (pByte == null)
        return str;

      ArrayList al = new ArrayList();

      while ((*pByte) != 0)
      {
        al.Add(*pByte++);
      }
      byte[] b = new byte[al.Count];
      for (int i = 0; i < al.Count; i++)
      {
        b[i] = (byte)al[i];
      }
      return Encoding.Default.GetString(b);
    }

    public void ClearPrePrintBuffer()
    {
      _preText.Remove(0, _preText.Length);
    }

    /// <summary>
    /// Unlike PrintText(byte*), this ends each line with a newline and does not clamp the font
    /// size, so any value goes straight into the prefix.
    /// </summary>
    public int PrePrintText(string text, int FontSize)
    {
        _sysInfo = "CSharp PrePrint is being called: FontSize:" + FontSize;
        if (_logEnable) _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
        if (text == null)
            return -1;

        _preText.Append(GetPrefix(FontSize) + text + "\n");
        _sysInfo = "CSharp PrintText():  " + _preText.ToString();
        if (_logEnable) _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
        return 0;
    }

    /// <summary>
    /// printType is not used. A non-empty buffer is printed as one block followed by an extra
    /// newline; the buffer is cleared in every case, so a failed print loses the text.
    /// </summary>
    public int BeginPrint(int printType)
    {
      _sysInfo = "Print text:" + _preText.ToString();
      if (_logEnable) _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      if (_preText.Length > 0)
      {
        _printer.PageModePrint((int)OPOSPOSPrinterConstants.OPOS_PM_STANDARD);
        _lastRes = _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, _preText.ToString());
        _lastRes = _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "\n");
      }
      _preText.Remove(0, _preText.Length);
      // This is the status of the last device call, which is the trailing newline print when the
      // buffer had text.
      return _printer.ResultCode;
    }

    public int BeginPrint()
    {
      return BeginPrint(0);
    }

    /// <summary>
    /// A null pointer becomes an empty file path; width and alignment are passed to PrintBitmap
    /// unchanged.
    /// </summary>
    public unsafe void printBitmap(byte* pFilePath, int width, int alignment)
    {
      string filePath = ConvertBytePointerToString(pFilePath);
      _lastRes = _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_STANDARD));
      _lastRes = _printer.PrintBitmap((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT,
             filePath, width, alignment);
    }

    public void printBitmap(string filePath, int width, int alignment)
    {
      _lastRes = _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_STANDARD));
      _lastRes = _printer.PrintBitmap((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT,
             filePath, width, alignment);
    }


    public void SetLearningMode()
    {
        int io_1 = 0;
        string io_2 = "";
        // Only the result is logged; io_1 and io_2 are not read back.
        _lastRes = _printer.DirectIO(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_DO_PRINT_LEARNING_MODE), ref io_1, ref io_2);
        _sysInfo = "Set printer Learning Mode:" + _printer.ResultCode + "\n";
        if (_logEnable)
            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
    }

    internal void SetBitMap(string file)
    {
      // Registers the file as bitmap number 1 with normal width and centered alignment.
      _lastRes = _printer.SetBitmap(1, 0, file,
            Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_BM_NORMAL), Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_BC_CENTER));
      if (_logEnable)
        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
    }

    private string GetPrefix(int iFont)
    {
      string prefix = "";
      char chTmp = (char)27;

      // The {0} placeholder takes the size, so GetPrefix(42) yields ESC followed by "|42fT".
      prefix = chTmp.ToString() + "|" + "{0}" + "f" + "T";
      return string.Format(prefix, iFont);
    }

    public void SelectPaper(Paper paper)
    {
        // Paper.TICKET sends 1 and Paper.LABLE sends 2.
        int io_1 = Convert.ToInt32(paper);
        string io_2 = "";

        _lastRes = _printer.DirectIO(
            Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_DO_CHANGE_LOADER_TYPE), ref io_1, ref io_2);
        _sysInfo = "Select " + paper.ToString() + " Paper:"
            + _printer.ResultCode + "\n";
        if (_logEnable)
            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
    }

    /// <summary>
    /// set reversing 80 dots to remove the pringting paper
    /// </summary>
    public int SetReversingDistance()
    {
      _sysInfo = "";
      // Both io values are sent in and then logged as returned by the device.
      int io_1 = 80;
      string io_2 = "";

      _lastRes = _printer.DirectIO(
          Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_DO_EJECT_PAMETER), ref io_1, ref io_2);
      _sysInfo = "set reversing distance to 80 dots: " + _lastRes + "io:" + io_1
                                + " strIo:" + io_2 + "\n";
      if (_logEnable)
        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);

      return _lastRes;
    }

    /// <summary>
    /// Check printer head temperature
    /// </summary>
    public void CheckPrinterHeadTemperature()
    {
        int io_1 = 0;
        string io_2 = "";
        // The reading arrives in the string argument and is only kept in SysInfo; it is neither
        // returned nor logged.
        _printer.DirectIO(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_DO_GET_TEMPERATURE), ref io_1, ref io_2);
        _sysInfo = "Check the printer head temperature:" + io_2;
    }

    /// <summary>
    /// Load label layout
    /// </summary>
    /// <param name="plable_layout_xml">The label layout</param>
    public unsafe void LoadLabelLayout(byte* plable_layout_xml)
    {
        // A null pointer becomes an empty layout string, which is still sent to the device.
        string lable_layout_xml = ConvertBytePointerToString(plable_layout_xml);
        LoadLabelLayout(lable_layout_xml);
    }

    /// <summary>
    /// Load label layout
    /// </summary>
    /// <param name="lable_layout_xml">The label layout</param>
    public void LoadLabelLayout(string lable_layout_xml)
    {
        int io_1 = 0;
        // The layout text travels in the DirectIO string argument.
        string io_2 = lable_layout_xml;
        _lastRes = _printer.DirectIO(
            Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_DO_LOAD_LAYOUT), ref io_1, ref io_2);
        _sysInfo = "load the layout: " + _lastRes + "io:" + io_1 + " strIo:" + io_2 + "\n";
        // When the load fails, the method stops early and _elements keeps the field list of any
        // earlier layout.
        if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
        {
            if( _logEnable )
                _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
            return;
        }
        // get the filed list
        io_1 = 0;
        io_2 = "";
        _lastRes = _printer.DirectIO(
            Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_DO_GET_FIELDS), ref io_1, ref io_2);
        _sysInfo = _sysInfo + "get fields: " + _lastRes + "io:" + io_1
                + " Elements:" + io_2 + "\n";
        if (_logEnable)
            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
        // Stored even if the field query failed, in which case PrintLabel may refuse to print or
        // fail parsing.
        _elements = io_2;
    }

    public void PrintLabel(Product product)
    {
      char estr = Convert.ToChar(27);
      if (_logEnable)
      {
        _sysInfo = "Print Label begin:";
        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      }

      // Label page mode must be entered before the fields are sent; the page is only printed by
      // the PM_PRINT call at the end.
      _lastRes = _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_LABEL));
      _sysInfo = "PageModePrint : " + _printer.ResultCode + "\n";
      if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
      {
          if (_logEnable)
              _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
          return;
      }

      if (_elements == null || _elements.Trim().Length == 0)
      {
        _sysInfo = " Label Fields error.\n";
        if (_logEnable)
            _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
        return ;
      }
      // calculate the fields;
      foreach (string id in _elements.Split(','))
      {
        // Each id must parse as an integer (surrounding spaces are allowed), otherwise
        // Convert.ToInt32 throws a FormatException and the label is left unprinted. Ids without a
        // case send nothing but are still logged with the previous status text.
        switch (Convert.ToInt32(id))
        {
          case 1:
            // Each field is sent as "^[" + id + ";" + value text; e.g. a weight of 0.5 gives "^[1;
            // 0.500".
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[1; " + product.Weight.ToString("F3"));
            _sysInfo = "weight " + _printer.ResultCode + "\n";
            break;
          case 5:
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[5; " + product.UnitPrice.ToString("F2") + "/kg");
            _sysInfo = "Unit Price " + _printer.ResultCode + "\n";
            break;
          case 7:
            // The amount is price times weight, rounded to two decimals; e.g. 12.34 × 0.5 gives
            // 6.17, sent as "^[7; 6.17".
            double amountMoney = System.Math.Round(product.UnitPrice * product.Weight, 2);
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[7; " + amountMoney.ToString());
            _sysInfo = "Price " + _printer.ResultCode + "\n";
            break;
          case 16:
            // This field always receives the same fixed text, independent of the product.
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[16; 123456789");
            break;
          case 73:
            // The product name is prefixed with the font escape for size 45, the same form
            // GetPrefix builds.
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[73; " + estr + "|45fT"
                + product.ProdName);
            _sysInfo = "Product Name " + _printer.ResultCode + "\n";
            break;
          case 27:
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[27; " + product.PackageDate);
            _sysInfo = "Package Date " + _printer.ResultCode + "\n";
            break;
          case 31:
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "^[31;" + estr
                + "|*34Rs104h000w000a-2t-13d" + product.BarCode + "e");
            _sysInfo = "EAN13 Barcode " + _printer.ResultCode + "\n";
            break;
          case 236:
            _printer.PrintNormal((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT,
                 "^[236;" + estr + "|*30Rs204h300w300a-2t-13d21TestOKe");
            break;
        }
        if (_logEnable)
        {
          _sysInfo = "Field #" + id + ":" + _sysInfo;
          _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
        }
      }
      // Only the status of the last field sent is checked here, so an earlier failed field does
      // not stop the print.
      if (_printer.ResultCode != (int)OPOSPOSPrinterConstants.OPOS_SUCCESS)
      {
          if (_logEnable)
              _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
          return;
      }
      // Switching to print mode outputs the page that was composed in label mode.
      _lastRes = _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_PRINT));
      _sysInfo = "Print Label--PageModePrint  " + _printer.ResultCode + "\n";
      if (_logEnable)
        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      if (_logEnable)
      {
        _sysInfo = "Print Label End.";
        _logManager.WriteLog(LogManager.LogFile.Printer, _sysInfo);
      }
    }

    /// <summary>
    /// Test Method
    /// </summary>
    internal void Test()
    {
      // Issues a fixed sequence of device calls straight to the OPOS object, checking no results
      // and touching neither _lastRes nor _sysInfo.
      _printer.CutPaper(20);
      _printer.PrintBarCode((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, "示例条码测试",
        Convert.ToInt16(OPOSPOSPrinterConstants.OPOS_BCS_QRCODE), 20, 20,
        Convert.ToInt16(OPOSPOSPrinterConstants.OPOS_PBC_CENTER), Convert.ToInt16(OPOSPOSPrinterConstants.OPOS_BC_TEXT_BELOW));
      // The page mode is set to standard, then label, then print, one after another.
      _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_STANDARD));
      _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_LABEL));
      _printer.PageModePrint(Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PM_PRINT));
      _printer.SetLogo(1, "Ixnenor");
      string data = "";
      _printer.UpdateFirmware(data);
      string pFilePath = "";
      _printer.PrintBitmap((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT,
              pFilePath, Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_BM_NORMAL), Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_BC_CENTER));
      string strCode = "1234567890";
      _printer.PrintBarCode((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT, strCode,
                Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_BCS_QRCODE),
                20, 20,
                Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_PBC_CENTER), Convert.ToInt32(OPOSPOSPrinterConstants.OPOS_BC_NONE));
      string logodata = "Ixnenor";
      _printer.SetLogo(1, logodata);
      _printer.ClaimDevice(0);
      int state = _printer.State;
      string Info = _printer.CheckHealthText;
      _printer.TransactionPrint((int)OPOSPOSPrinterConstants.OPOS_PN_RECEIPT,
                (int)OPOSPOSPrinterConstants.OPOS_TP_TRANSACTION);
      int i = _printer.RecLineChars;
      _printer.ClearOutput();
      _printer.ClearPrintArea();
    }

    internal int GetMaxDotsPerLine()
    {
      string io_2 = "";
      int io_1 = 0;
      _printer.DirectIO((int)OPOSPOSPrinterConstants.OPOS_DO_GET_MAX_LINE, ref io_1, ref io_2);
      // The device returns the value as text in the string argument; an empty or non-numeric reply
      // makes Convert.ToInt32 throw a FormatException.
      return Convert.ToInt32(io_2);
    }
  }
}
