// Stand-in for the OPOS device controls (POS.Devices interop): no OPOS control or printer is on
// these machines. What the printer is sent goes to standard output, as it would go on paper.
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace POS.Devices
{
    public interface OPOSPOSPrinter
    {
        int ResultCode { get; }
        int ResultCodeExtended { get; }
        string ErrorString { get; }
        bool DeviceEnabled { get; set; }
        int State { get; }
        string CheckHealthText { get; }
        int RecLineChars { get; }
        int Open(string DeviceName);
        int ClaimDevice(int Timeout);
        int ReleaseDevice();
        int Close();
        int CheckHealth(int Level);
        int PageModePrint(int Control);
        int PrintNormal(int Station, string Data);
        int PrintBitmap(int Station, string FileName, int Width, int Alignment);
        int SetBitmap(int BitmapNumber, int Station, string FileName, int Width, int Alignment);
        int PrintBarCode(int Station, string Data, int Symbology, int Height, int Width, int Alignment, int TextPosition);
        int CutPaper(int Percentage);
        int SetLogo(int Location, string Data);
        int UpdateFirmware(string FirmwareFileName);
        int TransactionPrint(int Station, int Control);
        int ClearOutput();
        int ClearPrintArea();
        int DirectIO(int Command, ref int pData, ref string pString);
    }

    public class OPOSPOSPrinterClass : OposDevice, OPOSPOSPrinter
    {
        private const int MAX_LINE_DOTS = 576;
        private XDocument _layout;
        private StringBuilder _label;

        public string ErrorString { get { return ""; } }
        public int State { get { return IsOpen ? 2 : 1; } }
        public string CheckHealthText { get; private set; }
        public int RecLineChars { get { return 48; } }

        /// <summary>
        /// Always reports success with a fixed text here, unlike OPOS, where the control checks the
        /// device and can report a fault.
        /// </summary>
        public int CheckHealth(int Level)
        {
            CheckHealthText = "Health check: OK";
            return Result(OposConstants.OPOS_SUCCESS);
        }

        /// <summary>
        /// In label mode what is sent is assembled into one label, which PM_PRINT prints. Outside
        /// label mode there is no label, and PM_PRINT is refused.
        /// </summary>
        public int PageModePrint(int Control)
        {
            switch ((OPOSPOSPrinterConstants)Control)
            {
                case OPOSPOSPrinterConstants.OPOS_PM_LABEL:
                    _label = new StringBuilder();
                    break;
                case OPOSPOSPrinterConstants.OPOS_PM_PRINT:
                    if (_label == null)
                        return Result(OposConstants.OPOS_E_ILLEGAL);
                    Console.Out.Write(_label.ToString());
                    _label = null;
                    break;
                default:
                    _label = null;
                    break;
            }
            return Result(OposConstants.OPOS_SUCCESS);
        }

        /// <summary>
        /// The Station argument is ignored here, whereas OPOS prints on the station that is named.
        /// </summary>
        public int PrintNormal(int Station, string Data)
        {
            // A carriage return prints the line and feeds on paper; one just before a line feed adds nothing.
            Data = Data.Replace("\r\n", "\n").Replace('\r', '\n');
            if (!Data.EndsWith("\n"))
                Data += "\n";
            if (_label != null)
                _label.Append(Data);
            else
                Console.Out.Write(Data);
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int PrintBitmap(int Station, string FileName, int Width, int Alignment)
        {
            // Writes the file name in brackets instead of printing the image, unlike OPOS, and
            // ignores Width and Alignment.
            Console.Out.WriteLine("[bitmap " + FileName + "]");
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int SetBitmap(int BitmapNumber, int Station, string FileName, int Width, int Alignment)
        {
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int PrintBarCode(int Station, string Data, int Symbology, int Height, int Width, int Alignment, int TextPosition)
        {
            // Writes the data in brackets instead of printing the symbol, unlike OPOS, and ignores
            // every layout argument.
            Console.Out.WriteLine("[barcode " + Data + "]");
            return Result(OposConstants.OPOS_SUCCESS);
        }

        /// <summary>
        /// Cutting, logos, firmware, transaction printing and clearing do nothing here and return
        /// success, unlike OPOS, where each acts on the printer or its output.
        /// </summary>
        public int CutPaper(int Percentage) { return Result(OposConstants.OPOS_SUCCESS); }
        public int SetLogo(int Location, string Data) { return Result(OposConstants.OPOS_SUCCESS); }
        public int UpdateFirmware(string FirmwareFileName) { return Result(OposConstants.OPOS_SUCCESS); }
        public int TransactionPrint(int Station, int Control) { return Result(OposConstants.OPOS_SUCCESS); }
        public int ClearOutput() { return Result(OposConstants.OPOS_SUCCESS); }
        public int ClearPrintArea() { return Result(OposConstants.OPOS_SUCCESS); }

        public int DirectIO(int Command, ref int pData, ref string pString)
        {
            switch ((OPOSPOSPrinterConstants)Command)
            {
                case OPOSPOSPrinterConstants.OPOS_DO_LOAD_LAYOUT:
                    try
                    {
                        _layout = XDocument.Parse(pString ?? "");
                    }
                    catch (XmlException)
                    {
                        return Result(OposConstants.OPOS_E_ILLEGAL);
                    }
                    break;
                case OPOSPOSPrinterConstants.OPOS_DO_GET_FIELDS:
                    // Each element of the layout with an id attribute is a field, in document order.
                    pString = _layout == null ? "" : string.Join(",", _layout.Descendants()
                        .Where(e => e.Attribute("id") != null).Select(e => e.Attribute("id").Value));
                    break;
                case OPOSPOSPrinterConstants.OPOS_DO_GET_MAX_LINE:
                    pString = MAX_LINE_DOTS.ToString();
                    break;
                case OPOSPOSPrinterConstants.OPOS_DO_GET_TEMPERATURE:
                    pString = "25";
                    break;
                case OPOSPOSPrinterConstants.OPOS_DO_FEED:
                    Console.Out.WriteLine();
                    break;
            }
            return Result(OposConstants.OPOS_SUCCESS);
        }
    }
}
