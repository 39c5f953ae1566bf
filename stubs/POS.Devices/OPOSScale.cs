// Stand-in for the OPOS device controls (POS.Devices interop): no OPOS control or device is on
// these machines. The weight on the pan, in grams, is read from the SCALE_WEIGHT variable.
using System;

namespace POS.Devices
{
    public interface OPOSScale
    {
        int ResultCode { get; }
        int ResultCodeExtended { get; }
        bool DeviceEnabled { get; set; }
        bool ZeroValid { get; set; }
        int ScaleLiveWeight { get; }
        int TareWeight { get; set; }
        decimal UnitPrice { get; set; }
        int Open(string DeviceName);
        int ClaimDevice(int Timeout);
        int ReleaseDevice();
        int Close();
        int ReadWeight(out int WeightData, int Timeout);
        int ZeroScale();
        int DirectIO(int Command, ref int pData, ref string pString);
    }

    public class OPOSScaleClass : OposDevice, OPOSScale
    {
        private int _zero;
        private bool _zeroValid;
        private int _tare;
        private decimal _unitPrice;

        public bool ZeroValid
        {
            get { Result(OposConstants.OPOS_SUCCESS); return _zeroValid; }
            set { _zeroValid = value; Result(OposConstants.OPOS_SUCCESS); }
        }

        public int TareWeight
        {
            get { Result(OposConstants.OPOS_SUCCESS); return _tare; }
            set { _tare = value; Result(OposConstants.OPOS_SUCCESS); }
        }

        public decimal UnitPrice
        {
            get { Result(OposConstants.OPOS_SUCCESS); return _unitPrice; }
            set { _unitPrice = value; Result(OposConstants.OPOS_SUCCESS); }
        }

        /// <summary>
        /// The weight now on the pan, in grams; 0 is an empty pan.
        /// </summary>
        private static int PanWeight
        {
            get
            {
                int weight;
                int.TryParse(Environment.GetEnvironmentVariable("SCALE_WEIGHT"), out weight);
                return weight;
            }
        }

        private int NetWeight
        {
            get { return PanWeight - _tare - _zero; }
        }

        public int ScaleLiveWeight
        {
            get
            {
                Result(OposConstants.OPOS_SUCCESS);
                return NetWeight;
            }
        }

        /// <summary>
        /// An empty pan answers OPOS_E_TIMEOUT at once instead of waiting out the timeout.
        /// </summary>
        public int ReadWeight(out int WeightData, int Timeout)
        {
            WeightData = 0;
            if (PanWeight == 0)
                return Result(OposConstants.OPOS_E_TIMEOUT);
            WeightData = NetWeight;
            return Result(OposConstants.OPOS_SUCCESS);
        }

        public int ZeroScale()
        {
            _zero = PanWeight;
            return Result(OposConstants.OPOS_SUCCESS);
        }

        /// <summary>
        /// Command 800 answers the status as "state|unit|tare|weight", unit 0 for grams.
        /// </summary>
        public int DirectIO(int Command, ref int pData, ref string pString)
        {
            if (Command == 800)
                pString = string.Format("{0}|0|{1}|{2}", PanWeight == 0 ? 0 : 1, _tare, NetWeight);
            return Result(OposConstants.OPOS_SUCCESS);
        }
    }
}
