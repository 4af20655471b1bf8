using System;
using System.Linq;
using GlobalParams;
using RecognizeMoney;

namespace Example
{
    /// <summary>
    /// Example &lt;LocationHook|OCR|X11|Monitor&gt; [FindAutoLedCom] [Setting=Value ...]
    /// Prints each amount recognized, and with FindAutoLedCom each port's data, until a line or
    /// the end of standard input.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Each argument holding '=' sets the GlobalStatic property named before the first '='.
            // Everything after that '=' is the value, so "LocationType=a=b" sets "a=b".
            foreach (string[] setting in args.Where(a => a.Contains('=')).Select(a => a.Split(new[] { '=' }, 2)))
            {
                // A name that is not a public GlobalStatic property leaves property null, and
                // SetValue then throws.
                var property = typeof(GlobalStatic).GetProperty(setting[0]);
                // Enum values are parsed by member name. Other types go through
                // Convert.ChangeType, which uses the current culture.
                property.SetValue(GlobalStatic.Ins, property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, setting[1])
                    : Convert.ChangeType(setting[1], property.PropertyType));
            }
            bool find = args.Contains("FindAutoLedCom");
            IMoney recognizer;
            Action start = null;
            // The recognizer name must be the first argument. A setting given first falls through
            // to the usage message.
            switch (args.FirstOrDefault())
            {
                case "LocationHook":
                    recognizer = new HelperLocationHook();
                    break;
                case "OCR":
                    recognizer = new HelperOCRNew3_4();
                    break;
                case "X11":
                    var x11 = new HelperSerialPortAxCommMonitorX11();
                    // With FindAutoLedCom, each port's data is printed and FindAutoLedCom runs
                    // instead of StartService.
                    if (find)
                    {
                        x11.OnWriteSerialPortEvent += (port, data) => Console.WriteLine(port + " " + data);
                        start = x11.FindAutoLedCom;
                    }
                    recognizer = x11;
                    break;
                case "Monitor":
                    var monitor = new HelperSerialPortMoitor();
                    if (find)
                    {
                        monitor.OnWriteSerialPortEvent += (port, money) => Console.WriteLine(port + " " + money);
                        start = monitor.FindAutoLedCom;
                    }
                    recognizer = monitor;
                    break;
                default:
                    Console.Error.WriteLine("Example <LocationHook|OCR|X11|Monitor> [FindAutoLedCom] [Setting=Value ...]");
                    return 1;
            }
            recognizer.RecognizeEvent += (money, sender) => Console.WriteLine(money);
            (start ?? recognizer.StartService)();
            // Blocks until a line or end of input, then stops the recognizer.
            Console.ReadLine();
            recognizer.StopService();
            return 0;
        }
    }
}
