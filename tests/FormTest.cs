using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZedGraph;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DewHeaterManager.Tests {
    /// <summary>
    /// The PWI3 stand-in as a separate process; its printed command lines are collected.
    /// </summary>
    public sealed class Pwi3 : IDisposable {
        private readonly string _file = Path.GetTempFileName();
        private readonly Process _process;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public Pwi3(string temperatures) {
            Temperatures = temperatures;
            _process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pwi3StandIn.exe") + " " + _file) { UseShellExecute = false, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            Assert.StartsWith("Listening", Take(1)[0]);
        }

        public string Temperatures { set { File.WriteAllText(_file, value); } }

        public string[] Take(int count) {
            return Enumerable.Range(0, count).Select(i => _lines.TryTake(out string line, 10000) ? line : null).ToArray();
        }

        public void Dispose() {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// Starts the main form as Program does, with the given settings saved first.
    /// </summary>
    public abstract class FormTest : IDisposable {
        private static DateTime _lastStart;
        protected DewHeaterManagerMainForm Form;
        protected Pwi3 Pwi3;
        protected readonly List<string> Notifications = new List<string>();

        protected FormTest() {
            PWLib.Notification.Posted += OnPosted;
        }

        void OnPosted(string level, string title, string message) {
            Notifications.Add(title);
        }

        protected static string Temperatures(string primary, string secondary = "20") {
            return "ambient_efa=8\nambient_delta_t=8.2\nprimary=" + primary + "\nsecondary=" + secondary + "\nprimary_backplate=9\n";
        }

        protected void Start(Action<DewHeaterSettings> configure = null, Action beforeShow = null) {
            var settings = new DewHeaterSettings();
            configure?.Invoke(settings);
            settings.Save();
            // The log file is named to the second; one start a second keeps them apart. The time is
            // taken after the form has named its file, so the next start waits past that second.
            while (DateTime.Now.ToString("HHmmss") == _lastStart.ToString("HHmmss"))
                Thread.Sleep(50);
            Form = new DewHeaterManagerMainForm();
            _lastStart = DateTime.Now;
            beforeShow?.Invoke();
            Form.Show();
        }

        protected T Get<T>(string name) where T : Control {
            return (T)Form.Controls.Find(name, true).Single();
        }

        protected ZedGraphControl Graph => Get<ZedGraphControl>("graph");

        protected CurveItem Curve(string label) {
            return Graph.GraphPane.CurveList[label];
        }

        protected static bool EndsWithGap(CurveItem curve) {
            return curve.Points[curve.Points.Count - 1].X == double.MaxValue;
        }

        protected string Status => Get<TextBox>("textBoxStatus").Text;

        /// <summary>
        /// The log file that the link names, in the data folder.
        /// </summary>
        protected string LogFile => Path.Combine(PWLib.Paths.ZenbeTroHomeDir, "DewHeaterManager", Get<LinkLabel>("linkLabelDataLog").Text.Substring("Data logged to ".Length));

        protected static readonly string WeatherFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Test.Weather.txt");

        protected void Tick() {
            typeof(DewHeaterManagerMainForm).GetMethod("timerRefresh_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty });
        }

        protected void ConnectPwi3(string temperatures) {
            Pwi3 = new Pwi3(temperatures);
            Get<CheckBox>("checkBoxConnectPwi3").Checked = true;
            Assert.Equal(new[] { "heater 0 off", "heater 1 off", "fans off" }, Pwi3.Take(3));
        }

        /// <summary>
        /// The weather stand-in reads Test.Weather.txt beside the tests.
        /// </summary>
        protected void ConnectWeather(string temperature, string humidity) {
            File.WriteAllText(WeatherFile, "Temperature=" + temperature + "\nHumidity=" + humidity + "\n");
            App.Settings.AscomWeatherDriver = "Test.Weather";
            Get<CheckBox>("checkBoxConnectWeatherDriver").Checked = true;
        }

        public void Dispose() {
            PWLib.Notification.Posted -= OnPosted;
            Form?.Dispose();
            Pwi3?.Dispose();
        }
    }
}
