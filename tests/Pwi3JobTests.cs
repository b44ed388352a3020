using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DewHeaterManager.Tests {
    public class Pwi3JobTests : FormTest {
        [Fact]
        public void ConnectSwitchesAllOffAndEachTickGrowsTheCurvesAndStatus() {
            Start();
            ConnectPwi3(Temperatures("9.5"));
            Tick();
            Tick();

            foreach (string label in new[] { "Ambient", "Primary", "Secondary", "Backplate" })
                Assert.Equal(2, Curve(label).Points.Count);
            Assert.Equal(9.5, Curve("Primary").Points[1].Y);
            Assert.Contains("Ambient (EFA): 8.00 C", Status);
            Assert.Contains("Primary:       9.50 C", Status);
            Assert.Contains("Backplate:     9.00 C", Status);
        }

        [Fact]
        public void ManualButtonsSendTheirRequestsAndShowTheActiveState() {
            Start();
            ConnectPwi3(Temperatures("9.5"));
            foreach (string name in new[] { "buttonFansOn", "buttonFansOff", "buttonHeater1On", "buttonHeater1Off", "buttonHeater2On", "buttonHeater2Off", "buttonHeater1On" })
                Get<Button>(name).PerformClick();
            Assert.Equal(new[] { "fans normal", "fans off", "heater 0 on 100%", "heater 0 off", "heater 1 on 100%", "heater 1 off", "heater 0 on 100%" }, Pwi3.Take(7));

            Tick();
            Assert.Equal(Color.Goldenrod, Get<Button>("buttonHeater1On").BackColor);
            Assert.NotEqual(Color.Red, Get<Button>("buttonHeater1Off").BackColor);
            Assert.Equal(Color.Red, Get<Button>("buttonFansOff").BackColor);
            Assert.Equal(9.5, Curve("Heater").Points[0].Y);
            Assert.Equal(0, Curve("Fans").Points.Count);
        }

        [Fact]
        public void RegulationSwitchesByTheRulesWithTheDutyCyclesAndLocksTheManualPanel() {
            Start(s => { s.PrimaryDutyCyclePercent = 40; s.SecondaryDutyCyclePercent = 60; });
            ConnectPwi3(Temperatures("8.5", "8.2"));
            Get<CheckBox>("checkBoxRegulate").Checked = true;
            Tick();
            Assert.Equal(new[] { "heater 0 on 40%", "heater 1 on 60%", "fans off" }, Pwi3.Take(3));
            Assert.False(Get<Control>("groupPanelManualControls").Enabled);

            Get<CheckBox>("checkBoxRegulate").Checked = false;
            Tick();
            Assert.True(Get<Control>("groupPanelManualControls").Enabled);
        }

        [Fact]
        public void TheLogGetsOneHeaderAndOneRowATick() {
            Start();
            ConnectPwi3(Temperatures("9.5"));
            Get<Button>("buttonFansOn").PerformClick();
            Tick();
            Tick();

            string[] lines = File.ReadAllLines(LogFile);
            Assert.Equal(3, lines.Length);
            Assert.Equal("Local time,Ambient_EFA,Ambient_DT,Primary,Secondary,Backplate,Humidity,Weather station temperature,Dew point,Heater1,Heater2,Fans,IsRegulating", lines[0]);
            Assert.Equal("8.000,8.200,9.500,20.000,9.000,-999.0,-999.000,-999.000,0,0,1,0", lines[2].Substring(lines[2].IndexOf(',') + 1));
        }

        [Theory]
        [InlineData("primary_backplate=9\n", "-999.00")]
        [InlineData("primary=abc\n", "-998.00")]
        public void AMissingOrUnreadableReadingEndsTheCurveWithOneGapAndSkipsRegulation(string badPrimary, string shown) {
            Start(s => s.HeatRelativeToDewPoint = false);
            ConnectPwi3(Temperatures("8.5"));
            Get<CheckBox>("checkBoxRegulate").Checked = true;
            Tick();
            Assert.Equal("heater 0 on 100%", Pwi3.Take(3)[0]);

            Pwi3.Temperatures = "ambient_efa=8\nsecondary=20\n" + badPrimary;
            Tick();
            Tick();
            Assert.Equal(2, Curve("Primary").Points.Count);
            Assert.True(EndsWithGap(Curve("Primary")));
            Assert.Contains("Primary:       " + shown, Status);
            Assert.Equal("heater 0 off", Pwi3.Take(6)[3]);
        }

        string[] Regulate(string primary) {
            Pwi3.Temperatures = Temperatures(primary);
            Tick();
            return Pwi3.Take(3);
        }

        [Theory]
        [InlineData(true, true, "9.5", "heater 0 on 100%")]
        [InlineData(false, true, "9.5", "heater 0 off")]
        [InlineData(false, true, "8.5", "heater 0 on 100%")]
        public void TheDewPointAndAmbientRulesAreOred(bool dewPointRule, bool ambientRule, string primary, string heater0) {
            // Dew point about 6.7 C, ambient 8 C.
            Start(s => { s.HeatRelativeToDewPoint = dewPointRule; s.HeatRelativeToAmbient = ambientRule; s.HeaterDewPointDeltaC = 5; });
            ConnectPwi3(Temperatures(primary));
            ConnectWeather("10", "80");
            Get<CheckBox>("checkBoxRegulate").Checked = true;
            Assert.Equal(heater0, Regulate(primary)[0]);
        }

        [Fact]
        public void AHeaterThatIsOnNeedsOneDegreeMoreToSwitchOff() {
            Start(s => s.HeatRelativeToDewPoint = false);
            ConnectPwi3(Temperatures("8.5"));
            Get<CheckBox>("checkBoxRegulate").Checked = true;
            Assert.Equal("heater 0 on 100%", Regulate("8.5")[0]);
            Assert.Equal("heater 0 on 100%", Regulate("9.5")[0]);
            Assert.Equal("heater 0 off", Regulate("10.5")[0]);
            Assert.Equal("heater 0 off", Regulate("9.5")[0]);
        }

        [Fact]
        public void FansRunClearOfTheHeatingThresholdsAndNeedOneDegreeMoreToStart() {
            Start(s => { s.HeatRelativeToDewPoint = false; s.FansAmbientDeltaC = 2; });
            ConnectPwi3(Temperatures("10.5"));
            Get<CheckBox>("checkBoxRegulate").Checked = true;
            Assert.Equal("fans off", Regulate("10.5")[2]);
            Assert.Equal("fans normal", Regulate("11.5")[2]);
            Assert.Equal("fans normal", Regulate("10.5")[2]);
            Assert.Equal("fans off", Regulate("9.8")[2]);

            App.Settings.FansAmbientDeltaC = 0;
            Assert.Equal("fans off", Regulate("9.5")[2]);
            Assert.Equal("fans normal", Regulate("10.5")[2]);
        }

        [Fact]
        public void Pwi3NotRunningUnticksConnectWithANotification() {
            Start();
            ConnectPwi3(Temperatures("9.5"));
            Pwi3.Dispose();
            Tick();
            Assert.False(Get<CheckBox>("checkBoxConnectPwi3").Checked);
            Assert.Equal(new[] { "Error updating PWI3 status" }, Notifications);

            Get<CheckBox>("checkBoxConnectPwi3").Checked = true;
            Assert.False(Get<CheckBox>("checkBoxConnectPwi3").Checked);
            var window = Application.OpenForms.OfType<PWLibForms.Forms.NotificationForm>().Last();
            Assert.True(window.Visible);
            Assert.Contains("Error connecting to PWI3. Is it running?", window.Controls[0].Text);
            Pwi3 = null;
        }

        [Fact]
        public void AFailedCommandWhileRegulatingUnticksRegulation() {
            Start();
            Get<CheckBox>("checkBoxRegulate").Checked = true;
            Tick();
            Assert.False(Get<CheckBox>("checkBoxRegulate").Checked);
            Assert.Equal(new[] { "Error performing temperature regulation" }, Notifications);
        }
    }
}
