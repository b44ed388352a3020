// Replacement for the maker's PWLib ASCOM wrappers. There is no COM here: the weather station is a
// stand-in that reads "Temperature=" (C) and "Humidity=" (%) lines from <progId>.txt beside the
// executable at each read. The dew point is computed for real.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PWLib.ComWrappers.ASCOM {
    public interface IAscomObservingConditions {
        bool Connected { get; set; }
        double Temperature { get; }
        double Humidity { get; }
    }

    public interface IAscomUtilities_Util {
        double Humidity2DewPoint(double humidity, double temperature);
    }

    public class AscomObservingConditions : IAscomObservingConditions {
        private readonly string _file;

        private AscomObservingConditions(string file) {
            _file = file;
        }

        /// <summary>
        /// Throws, as an unregistered ProgID would, when the stand-in has no file of that name.
        /// </summary>
        public static IAscomObservingConditions Create(string progId) {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, progId + ".txt");
            if (!File.Exists(file))
                throw new ArgumentException("No driver is registered as " + progId);
            return new AscomObservingConditions(file);
        }

        public bool Connected { get; set; }
        public double Temperature => Read("Temperature");
        public double Humidity => Read("Humidity");

        double Read(string name) {
            string line = File.ReadAllLines(_file).FirstOrDefault(l => l.Trim().StartsWith(name + "="));
            if (line == null)
                throw new InvalidOperationException(name + " is not in " + _file);
            return double.Parse(line.Substring(line.IndexOf('=') + 1), CultureInfo.InvariantCulture);
        }
    }

    public class AscomUtilities_Util : IAscomUtilities_Util {
        public static IAscomUtilities_Util Create(string progId) {
            return new AscomUtilities_Util();
        }

        /// <summary>
        /// Magnus formula: humidity in %, temperatures in C.
        /// </summary>
        public double Humidity2DewPoint(double humidity, double temperature) {
            const double a = 17.62, b = 243.12;
            double gamma = Math.Log(humidity / 100) + a * temperature / (b + temperature);
            return b * gamma / (a - gamma);
        }
    }
}
