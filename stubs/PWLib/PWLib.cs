// Replacement for the maker's PWLib library: only the members DewHeaterManager calls, written
// from how the program uses them.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace PWLib {
    /// <summary>
    /// Notifications go to whoever listens, such as NotificationForm.
    /// </summary>
    public static class Notification {
        public static event Action<string, string, string> Posted;

        public static void Error(string title, string message) {
            Posted?.Invoke("Error", title, message);
        }

        public static void Error(string title, string message, Exception ex) {
            Error(title, message + Environment.NewLine + ex);
        }

        public static void Warning(string title, string message) {
            Posted?.Invoke("Warning", title, message);
        }
    }

    public static class Paths {
        public static string ZenbeTroHomeDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZenbeTro");
    }

    public static class PathUtil {
        public static string CombinePaths(string a, string b) {
            return Path.Combine(a, b);
        }

        public static void EnsureDirectoryExistsForFile(string path) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }
    }

    /// <summary>
    /// Comma-separated rows in the invariant culture, flushed at each line so the file can be read
    /// while it is written.
    /// </summary>
    public class CsvWriter {
        private readonly StreamWriter _writer;

        public CsvWriter(string path, bool append) {
            _writer = new StreamWriter(path, append) { AutoFlush = true };
        }

        /// <summary>
        /// Writes the header only into a file that holds nothing yet.
        /// </summary>
        public void WriteHeaderOnce(string[] header) {
            if (_writer.BaseStream.Length == 0)
                WriteLine(header);
        }

        public void WriteLine(object[] fields) {
            _writer.WriteLine(string.Join(",", fields.Select(Field)));
        }

        static string Field(object value) {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            return text;
        }
    }

    public struct Timestamp {
        private readonly DateTime _time;

        private Timestamp(DateTime time) {
            _time = time;
        }

        public static Timestamp Now => new Timestamp(DateTime.Now);

        public string YearToSecond_FilenameSafe() {
            return _time.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        }

        public string YearToMillisecond_FilenameSafe() {
            return _time.ToString("yyyy-MM-dd_HH-mm-ss.fff", CultureInfo.InvariantCulture);
        }
    }

    public static class StringUtil {
        /// <summary>
        /// Invariant culture; throws on anything that is not a finite number.
        /// </summary>
        public static double ParseDoubleStrict(string text) {
            double value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (double.IsNaN(value) || double.IsInfinity(value))
                throw new FormatException("Not a number: " + text);
            return value;
        }

        public static string FormatDoubleStrict(double value, string format) {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }

    public static class WebUtils {
        /// <summary>
        /// Throws on a failed request, an error status or a time-out.
        /// </summary>
        public static string HttpGetString(string url, int timeoutMs) {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.Proxy = null;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream())) {
                return reader.ReadToEnd();
            }
        }
    }

    public static class ProcessUtils {
        /// <summary>
        /// Hands a file or folder to the desktop. Mono's shell execute finds no opener for a
        /// folder, so there the desktop's xdg-open is called directly.
        /// </summary>
        public static void NavigateTo(string path) {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }

    public static class AppVersion {
        public static Version AssemblyVersion => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

        /// <summary>
        /// " major.minor.build", ready to append to a window title.
        /// </summary>
        public static string ToString3(Version version) {
            return " " + version.ToString(3);
        }
    }
}

namespace PWLib.ComboBoxItems {
    public class ComboBoxItem<T> {
        public ComboBoxItem(string text, T value) {
            Text = text;
            Value = value;
        }

        public string Text { get; }
        public T Value { get; }

        public override string ToString() {
            return Text;
        }
    }

    public class ComboBoxItem : ComboBoxItem<double> {
        public ComboBoxItem(string text, double value) : base(text, value) {
        }
    }
}
