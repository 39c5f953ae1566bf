/*
 * Exercises the single-instance scale, printer and cash drawer wrappers, asserting on their
 * SysInfo and LastResult values, on text written to standard output and on the last entry of their
 * log files. Capture redirects Console.Out around an action so that device output can be compared
 * as a string. Log reads a device log from a Log folder beside the assembly holding LogManager.
 * Within each test the steps depend on their order, because each one builds on state the previous
 * steps left in the shared instance.
 */
using System;
using System.IO;
using System.Text;
using Ixnenor.NORMELOR.MilaTor;
using POS.Devices;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The devices are single instances, and the printer and drawer write to standard output, so
    /// these tests run one at a time.
    /// </summary>
    [Collection("Devices")]
    public class MilaTorTests
    {
        const string ESC = "\u001b";

        /// <summary>
        /// Console.Out is restored in finally so that a failing assertion inside the action cannot
        /// leave later code writing into a discarded StringWriter.
        /// </summary>
        static string Capture(Action _action)
        {
            TextWriter saved = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                _action();
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        /// <summary>
        /// The file name comes from the enum value's name, so LogFile.Scale reads Log/Scale.log;
        /// TrimEnd drops trailing whitespace so EndsWith matches the last entry.
        /// </summary>
        static string Log(LogManager.LogFile _file)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(LogManager).Assembly.Location), "Log", _file + ".log");
            return File.ReadAllText(path).TrimEnd();
        }

        [Fact]
        public void WeighsWithPriceZeroAndTare()
        {
            // The reading comes from this variable, and 1250 becomes the raw weight returned
            // below.
            Environment.SetEnvironmentVariable("SCALE_WEIGHT", "1250");
            BizScale scale = BizScale.GetInstance();
            // Every call returns the same object, so state set here carries through the rest of
            // the test.
            Assert.Same(scale, BizScale.GetInstance());
            scale.LogEnable = true;
            scale.Initilize();
            Assert.True(scale.IsInit);
            // The 12.5 passed in does not appear anywhere: both SysInfo and the scale log record
            // "Set Price: 0".
            scale.SetPrice(12.5);
            Assert.Equal("Set Price: 0", scale.SysInfo);
            Assert.EndsWith("Set Price: 0", Log(LogManager.LogFile.Scale));
            Assert.Equal(1250, scale.ReadWeight());
            Assert.Equal(1250, scale.LiveWeight);
            Assert.Equal(1250m, scale.GetCurrentWeight());
            Assert.Equal(0m, scale.GetCurrentWeightUnit());

            scale.Tare = 150;
            Assert.Equal(150, scale.Tare);
            // Net weight is the raw weight minus the tare, 1250 - 150 = 1100, and the status
            // string ends with the tare and that net value.
            Assert.Equal(1100, scale.ReadWeight());
            Assert.Equal(150m, scale.GetCurrentTare());
            Assert.Equal("GetCurrentScaleStatus:1|0|150|1100", scale.SysInfo);

            scale.ZeroValid = true;
            Assert.True(scale.ZeroValid);
            scale.ZeroScale();
            // After ZeroScale, the same 1250 input reads -150, which is zero minus the 150 tare.
            Assert.Equal(-150, scale.ReadWeight());

            // With the variable cleared, the read fails: it returns -9999 and LastResult becomes
            // 112.
            Environment.SetEnvironmentVariable("SCALE_WEIGHT", null);
            Assert.Equal(-9999, scale.ReadWeight());
            Assert.Equal(112, scale.LastResult);
            scale.SetPrice(18.9);
            Assert.Equal("Set Price: 0", scale.SysInfo);
            scale.Dispose();
            Assert.False(scale.IsInit);
            Assert.Equal("Close Scale:0", scale.SysInfo);

            // Another application holds the scale.
            OPOSScale other = new OPOSScaleClass();
            // A second control opens and claims the same device, so Initilize below leaves IsInit
            // false with LastResult 102; Close then releases the claim.
            other.Open("IxnenorScale1");
            other.ClaimDevice(0);
            scale.Initilize();
            Assert.False(scale.IsInit);
            Assert.Equal(102, scale.LastResult);
            other.Close();
        }

        [Fact]
        public void KeepsTareAndZeroInTheRegistry()
        {
            BizScale scale = BizScale.GetInstance();
            // Values written through these properties read back unchanged, and writing 0 reads
            // back as 0.0.
            scale.RegistryTare = 1.5;
            scale.RegistryZero = 0.25;
            Assert.Equal(1.5, scale.RegistryTare);
            Assert.Equal(0.25, scale.RegistryZero);
            scale.RegistryTare = 0;
            Assert.Equal(0.0, scale.RegistryTare);
        }

        [Fact]
        public unsafe void PrintsAReceipt()
        {
            BizPrinter printer = BizPrinter.GetInstance();
            // Initialize opens and then claims the printer, adding one SysInfo line per step with
            // its result code.
            printer.Initialize();
            Assert.True(printer.DeviceEnabled);
            Assert.Equal("Open Printer:0\nClaim Printer:0\n", printer.SysInfo);

            string output = Capture(() =>
            {
                // PrintText outputs ESC, "|", its second argument and "fT" before the text, then a
                // newline; the pointer overload's "Buffered" comes out with 42, not the 99 that
                // was passed.
                printer.PrintNormal("Hello\n\n");
                Assert.Equal(0, printer.PrintText("Total 5.00", 35));
                byte[] text = Encoding.Default.GetBytes("Buffered\0");
                fixed (byte* p = text)
                {
                    Assert.Equal(0, printer.PrintText(p, 99));
                }
                // Null input returns -1 and adds nothing to the output.
                Assert.Equal(-1, printer.PrintText((byte*)null, 42));
                Assert.Equal(-1, printer.PrePrintText(null, 42));
                Assert.Equal(0, printer.PrePrintText("Thanks", 45));
                Assert.Equal(0, printer.BeginPrint());
            });
            Assert.Equal("Hello\n\n" + ESC + "|35fTTotal 5.00\n" + ESC + "|42fTBuffered\n" + ESC + "|45fTThanks\n\n", output);
            // Both the pointer text and the pre-printed text are logged as one "Print text" entry,
            // joined by a carriage return.
            Assert.EndsWith("Print text:" + ESC + "|42fTBuffered\r" + ESC + "|45fTThanks", Log(LogManager.LogFile.Printer));

            output = Capture(() =>
            {
                printer.PrePrintText("dropped", 42);
                // Clearing the buffer discards "dropped", so the capture holds only the feed's
                // newline and the two bitmap markers.
                printer.ClearPrePrintBuffer();
                printer.BeginPrint(0);
                printer.PrinterFeed();
                printer.printBitmap("logo.bmp", 200, -2);
                byte[] file = Encoding.Default.GetBytes("shop.bmp\0");
                fixed (byte* p = file)
                {
                    // Both overloads print a marker naming the file, and the 200 and -2 arguments
                    // leave no trace in the output.
                    printer.printBitmap(p, 200, -2);
                }
            });
            Assert.Equal("\n[bitmap logo.bmp]\n[bitmap shop.bmp]\n", output);
            printer.CheckHealth();
            Assert.Equal(0, printer.LastResult);
            printer.ClosePrinter();
            Assert.False(printer.DeviceEnabled);
            Assert.Equal("Close printer:0\n", printer.SysInfo);
        }

        [Fact]
        public unsafe void PrintsALabelFromTheLoadedLayout()
        {
            BizPrinter printer = BizPrinter.GetInstance();
            printer.Initialize();
            printer.SelectPaper(BizPrinter.Paper.LABLE);
            Assert.Equal("Select LABLE Paper:0\n", printer.SysInfo);
            Assert.Equal(0, printer.SetReversingDistance());
            // The 1.5 and 9.8 arguments show up as fields 1 and 5, and their product, 1.5 × 9.8 =
            // 14.7, appears as field 7.
            Product product = new Product("P1", "Apples", "App", "2000000012345", "D1", "kg", "", "", "", 1.5, 9.8, "", "2026-12-13");

            printer.LoadLabelLayout("<Label/>");
            // A layout without Field elements prints nothing and leaves a fields error in SysInfo.
            Assert.Equal("", Capture(() => printer.PrintLabel(product)));
            Assert.Equal(" Label Fields error.\n", printer.SysInfo);

            byte[] layout = Encoding.Default.GetBytes("<Label><Field id=\"1\"/><Field id=\"5\"/><Row><Field id=\"7\"/></Row>"
                + "<Field id=\"73\"/><Field id=\"27\"/><Field id=\"31\"/><Field id=\"99\"/></Label>\0");
            fixed (byte* p = layout)
            {
                printer.LoadLabelLayout(p);
            }
            // The field IDs are listed in document order, with the field nested inside Row placed
            // among the others.
            Assert.EndsWith("Elements:1,5,7,73,27,31,99\n", printer.SysInfo);
            // Neither this malformed XML nor the null string below replaces the loaded layout: the
            // null call leaves LastResult at 106, and printing still uses the seven IDs.
            printer.LoadLabelLayout("<Label><Broken></Label>");
            printer.LoadLabelLayout((string)null);
            Assert.Equal(106, printer.LastResult);
            string output = Capture(() => printer.PrintLabel(product));
            Assert.Equal(0, printer.LastResult);
            // Field 99 yields no line, field 73 wraps the name in the prefix PrintText uses with
            // 45, and field 31 embeds 2000000012345 in an escape sequence.
            Assert.Equal("^[1; 1.500\n^[5; 9.80/kg\n^[7; 14.7\n^[73; " + ESC + "|45fTApples\n^[27; 2026-12-13\n^[31;"
                + ESC + "|*34Rs104h000w000a-2t-13d2000000012345e\n", output);
            Assert.EndsWith("Print Label End.", Log(LogManager.LogFile.Printer));

            printer.SetLearningMode();
            Assert.Equal("Set printer Learning Mode:0\n", printer.SysInfo);
            printer.CheckPrinterHeadTemperature();
            Assert.Equal("Check the printer head temperature:25", printer.SysInfo);
            printer.ClosePrinter();
        }

        [Fact]
        public void OpensTheCashDrawer()
        {
            BizCashDrawer drawer = BizCashDrawer.GetInstance();
            Assert.Equal(0, drawer.Initialize());
            Assert.True(drawer.IsInit);
            string output = Capture(() => Assert.Equal(0, drawer.OpenDrawer()));
            Assert.Equal("[cash drawer opened]\n", output);
            // While the drawer counts as open, the four-number overload writes nothing and records
            // "Drawer is open", which goes to the Scale log.
            Assert.Equal("", Capture(() => drawer.OpenDrawer(1000, 800, 100, 500)));
            Assert.Equal("Drawer is open", drawer.SysInfo);
            Assert.EndsWith("Drawer is open", Log(LogManager.LogFile.Scale));
            drawer.Dispose();
            Assert.Equal(0, drawer.LastResult);
            Assert.False(drawer.IsInit);

            // After Dispose and a fresh Initialize, both overloads print the opened marker.
            drawer.Initialize();
            Assert.Equal("[cash drawer opened]\n", Capture(() => drawer.OpenDrawer(1000, 800, 100, 500)));
            Assert.Equal("[cash drawer opened]\n", Capture(() => drawer.OpenDrawer()));
            drawer.Dispose();
        }
    }
}
