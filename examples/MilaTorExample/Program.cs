/*
 * Runs one sale on a scale, a printer and a cash drawer in turn. It reads the weight at a unit
 * price, prints a label and a two-line receipt, opens the drawer, then releases the devices. The
 * exit code is 2 for wrong arguments and 1 for an empty pan.
 */
using System;
using System.Globalization;
using Ixnenor.NORMELOR.MilaTor;

namespace MilaTorExample
{
    /// <summary>
    /// Weighs an item at the unit price given, prints its label and a receipt, and opens the drawer.
    /// Usage: SCALE_WEIGHT=GRAMS mono MilaTorExample.exe UNIT_PRICE_PER_KG
    /// </summary>
    class Program
    {
        const string LAYOUT = "<Label><Field id=\"73\"/><Field id=\"1\"/><Field id=\"5\"/><Field id=\"7\"/><Field id=\"31\"/></Label>";

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SCALE_WEIGHT=GRAMS mono MilaTorExample.exe UNIT_PRICE_PER_KG");
                return 2;
            }
            // The price is parsed with the invariant culture, so a decimal point such as 3.40 is
            // expected whatever the machine's locale.
            double price = double.Parse(args[0], CultureInfo.InvariantCulture);
            BizScale scale = BizScale.GetInstance();
            BizPrinter printer = BizPrinter.GetInstance();
            BizCashDrawer drawer = BizCashDrawer.GetInstance();
            scale.Initilize();
            printer.Initialize();
            drawer.Initialize();

            scale.SetPrice(price);
            int grams = scale.ReadWeight();
            if (grams == -9999)
            {
                Console.Error.WriteLine("The pan is empty (set SCALE_WEIGHT to the weight in grams).");
                return 1;
            }
            Console.WriteLine("Weight: " + grams + " g");

            printer.SelectPaper(BizPrinter.Paper.LABLE);
            printer.LoadLabelLayout(LAYOUT);
            printer.PrintLabel(new Product("1001", "Apples", "Apples", "2000000010012", "1", "kg", "", "", "",
                grams / 1000.0, price, "", DateTime.Today.ToString("yyyy-MM-dd")));

            printer.SelectPaper(BizPrinter.Paper.TICKET);
            // Weights are shown in kilograms to three places, so 1250 g at 3.40 gives "Apples
            // 1.250 kg x 3.40" and a total of 4.25.
            printer.PrePrintText("Apples " + (grams / 1000.0).ToString("F3") + " kg x " + price.ToString("F2"), 42);
            printer.PrePrintText("Total " + Math.Round(price * grams / 1000.0, 2).ToString("F2"), 45);
            printer.BeginPrint();
            drawer.OpenDrawer();

            drawer.Dispose();
            printer.ClosePrinter();
            scale.Dispose();
            return 0;
        }
    }
}
