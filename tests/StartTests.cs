/*
 * Tests that starting the form titles it, creates a CSV data log named in the link, and that saved
 * settings round-trip through Save and Load while a missing settings file brings back the
 * defaults. The last test turns on the auto-connect settings and checks that start-up ticks the
 * Pwi3, weather and regulation boxes in that order, and that Pwi3 first gets heater-off and
 * fan-off commands.
 */
using PWLib;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DewHeaterManager.Tests {
    public class StartTests : FormTest {
        [Fact]
        public void StartCreatesTheLogFileAndNamesItInTheLink() {
            Start();

            Assert.StartsWith("Dew Heater Manager ", Form.Text);
            // The log name is TempLog_ followed only by digits, dashes and underscores, then .csv.
            Assert.Matches(@"^Data logged to TempLog_[-_0-9]+\.csv$", Get<LinkLabel>("linkLabelDataLog").Text);
            Assert.True(File.Exists(LogFile));
        }

        [Fact]
        public void SavedSettingsComeBackAndNoFileKeepsTheDefaults() {
            var saved = new DewHeaterSettings { HeaterDewPointDeltaC = 3.5, CoolRelativeToAmbient = false, AscomWeatherDriver = "My.Driver", AutoConnectPwi3 = true };
            saved.Save();
            var loaded = new DewHeaterSettings();
            loaded.Load();
            Assert.Equal(3.5, loaded.HeaterDewPointDeltaC);
            Assert.False(loaded.CoolRelativeToAmbient);
            Assert.Equal("My.Driver", loaded.AscomWeatherDriver);
            Assert.True(loaded.AutoConnectPwi3);

            // With the file gone, Load on the same object resets every value to its default rather
            // than keeping the 3.5 and the other saved values.
            File.Delete(Path.Combine(Paths.ZenbeTroHomeDir, "DewHeaterManager", "DewHeaterSettings.xml"));
            loaded.Load();
            Assert.Equal(2, loaded.HeaterDewPointDeltaC);
            Assert.True(loaded.CoolRelativeToAmbient);
            Assert.Equal("ASCOM.Simulator.ObservingConditions", loaded.AscomWeatherDriver);
            Assert.False(loaded.AutoConnectPwi3);
        }

        [Fact]
        public void AutoConnectTicksTheBoxesInOrderAtStart() {
            Pwi3 = new Pwi3(Temperatures("10"));
            var ticked = new List<string>();
            // The first callback edits the settings before start; the second attaches the
            // handlers, and it must run before the boxes are ticked or the list would come up
            // short.
            Start(s => { s.AutoConnectPwi3 = s.AutoConnectWeatherStation = s.AutoEnableTemperatureRegulation = true; }, () => {
                // Handlers are attached in the reverse of the expected order, so the recorded
                // order comes from the form and not from subscription.
                foreach (string name in new[] { "checkBoxRegulate", "checkBoxConnectWeatherDriver", "checkBoxConnectPwi3" })
                    Get<CheckBox>(name).CheckedChanged += (s, e) => ticked.Add(name);
            });

            Assert.Equal(new[] { "checkBoxConnectPwi3", "checkBoxConnectWeatherDriver", "checkBoxRegulate" }, ticked);
            // Only the first three commands are checked: both heaters and the fans are switched
            // off before anything else.
            Assert.Equal(new[] { "heater 0 off", "heater 1 off", "fans off" }, Pwi3.Take(3));
            Tick();
            Assert.Contains("Dew point:", Status);
            Assert.Contains("Primary:       10.00 C (DP", Status);
        }
    }
}
