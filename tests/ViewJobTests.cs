/*
 * Drives the started form through weather and Pwi3 readings, the time range box, a mouse-drag
 * zoom, the clear button and the data link, and checks the status text, the graph's curves and its
 * X scale. Status and curves are read after Tick, so each test connects its sources first and
 * ticks afterwards. Two tests reach protected Control and LinkLabel handlers by reflection, and
 * the last one puts a recording xdg-open script first on PATH to catch what the link opens.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DewHeaterManager.Tests {
    public class ViewJobTests : FormTest {
        [Fact]
        public void TheWeatherStationGivesTheDewPointInTheStatusCurveAndMargins() {
            Start();
            ConnectPwi3(Temperatures("12"));
            ConnectWeather("20", "50");
            Tick();

            Assert.Contains("WxTemperature: 20.00 C", Status);
            Assert.Contains("Humidity:      50.0%", Status);
            Assert.Contains("Dew point:     9.26 C", Status);
            // DP+2.7 is the primary's 12.00 C minus the 9.26 C dew point, which is 2.74, shown to
            // one decimal.
            Assert.Contains("Primary:       12.00 C (DP+2.7 A+4.0)", Status);
            Assert.Equal(9.26, Curve("Dew point").Points[0].Y, 2);
        }

        [Fact]
        public void LosingTheWeatherStationUnticksItAndEndsTheDewPointCurveWithOneGap() {
            Start();
            ConnectWeather("20", "50");
            Tick();
            // Only a temperature is left in the weather file, so the next Tick fails to update,
            // unticks the box and posts one notification.
            File.WriteAllText(WeatherFile, "Temperature=20\n");
            Tick();
            Assert.False(Get<CheckBox>("checkBoxConnectWeatherDriver").Checked);
            Assert.Equal(new[] { "Error updating weather station status" }, Notifications);

            Tick();
            Tick();
            // Two more ticks after the loss add a single point, so the curve holds the one reading
            // and one gap rather than a gap per tick.
            Assert.Equal(2, Curve("Dew point").Points.Count);
            Assert.True(EndsWithGap(Curve("Dew point")));
        }

        [Fact]
        public void TheTimeRangeSetsTheLastHoursOrFitsAllTheData() {
            Start();
            var range = Get<ComboBox>("comboBoxTimeRange");
            var scale = Graph.GraphPane.XAxis.Scale;
            range.SelectedIndex = 3;
            // Index 3 is the last six hours ending now, and four decimals of an OLE date allow
            // about four seconds of drift.
            Assert.Equal(DateTime.Now.ToOADate(), scale.Max, 4);
            Assert.Equal(DateTime.Now.AddHours(-6).ToOADate(), scale.Min, 4);

            range.SelectedIndex = 0;
            Assert.True(scale.MinAuto && scale.MaxAuto);
        }

        [Fact]
        public void AZoomHoldsTheRangeUntilUnzoom() {
            Start();
            var unzoom = Get<Button>("buttonUnzoom");
            Assert.False(unzoom.Enabled);
            // A left-button drag across the graph zooms it, which enables Unzoom.
            Drag(new Point(400, 100), new Point(500, 200));
            Assert.True(unzoom.Enabled);
            double zoomedMax = Graph.GraphPane.XAxis.Scale.Max;
            Tick();
            // While zoomed, a Tick leaves the X maximum where the zoom put it instead of moving it
            // to now.
            Assert.Equal(zoomedMax, Graph.GraphPane.XAxis.Scale.Max);

            unzoom.PerformClick();
            Assert.False(unzoom.Enabled);
            Assert.Equal(DateTime.Now.ToOADate(), Graph.GraphPane.XAxis.Scale.Max, 4);
        }

        /// <summary>
        /// OnMouseDown, OnMouseMove and OnMouseUp are protected, so each is invoked by reflection
        /// with a left-button, single-click event at its point.
        /// </summary>
        void Drag(Point from, Point to) {
            foreach (var (name, point) in new[] { ("OnMouseDown", from), ("OnMouseMove", to), ("OnMouseUp", to) })
                typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Graph, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
        }

        [Fact]
        public void ClearGraphEmptiesEveryCurve() {
            Start();
            ConnectPwi3(Temperatures("12"));
            ConnectWeather("20", "50");
            foreach (string name in new[] { "buttonFansOn", "buttonHeater1On", "buttonHeater2On" })
                Get<Button>(name).PerformClick();
            Tick();
            // One Tick with the fans and both heaters on gives eight curves one point each, so
            // clearing has data to remove.
            Assert.Equal(8, Graph.GraphPane.CurveList.Count(c => c.Points.Count == 1));

            Get<Button>("buttonClearGraph").PerformClick();
            Assert.All(Graph.GraphPane.CurveList, c => Assert.Equal(0, c.Points.Count));
        }

        [Fact]
        public void TheDataLinkHandsTheDataFolderToTheDesktop() {
            // A desktop opener that only writes down what it was given.
            string bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string opened = Path.Combine(bin, "opened");
            // The script writes its first argument to the opened file, so the test can read the
            // path the link hands to xdg-open.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            // Putting the folder first on PATH makes this xdg-open the one that is found.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            Start();

            var link = Get<LinkLabel>("linkLabelDataLog");
            // OnLinkClicked is protected, so the click on the first link is raised by reflection.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            // The opener runs as its own process, so the file is polled at most 50 times at 100
            // ms, which is five seconds.
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
                System.Threading.Thread.Sleep(100);
            // Trim drops the newline that echo adds after the path.
            Assert.Equal(Path.Combine(PWLib.Paths.ZenbeTroHomeDir, "DewHeaterManager"), File.ReadAllText(opened).Trim());
        }
    }
}
