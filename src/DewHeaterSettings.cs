using PWLib;
using System.IO;
using System.Xml.Serialization;

namespace DewHeaterManager {
    /// <summary>
    /// Kept as one XML file in the program's data folder.
    /// </summary>
    public class DewHeaterSettings {
        /// <summary>Heat a mirror while it is less than this far above the dew point (C).</summary>
        public double HeaterDewPointDeltaC { get; set; } = 2;
        /// <summary>Heat a mirror while it is less than this far above ambient (C).</summary>
        public double HeaterAmbientDeltaC { get; set; } = 1;
        /// <summary>Run the fans while the primary is more than this far above ambient (C).</summary>
        public double FansAmbientDeltaC { get; set; } = 1;
        public bool HeatRelativeToDewPoint { get; set; } = true;
        public bool HeatRelativeToAmbient { get; set; } = true;
        public bool CoolRelativeToAmbient { get; set; } = true;
        public double PrimaryDutyCyclePercent { get; set; } = 100;
        public double SecondaryDutyCyclePercent { get; set; } = 100;
        /// <summary>ASCOM ProgID of the ObservingConditions driver.</summary>
        public string AscomWeatherDriver { get; set; } = "ASCOM.Simulator.ObservingConditions";
        public bool AutoConnectPwi3 { get; set; }
        public bool AutoConnectWeatherStation { get; set; }
        public bool AutoEnableTemperatureRegulation { get; set; }

        static string FilePath => Path.Combine(Paths.ZenbeTroHomeDir, "DewHeaterManager", "DewHeaterSettings.xml");

        /// <summary>
        /// Fills this instance from the saved file, or with the defaults when nothing is saved.
        /// </summary>
        public void Load() {
            var loaded = new DewHeaterSettings();
            if (File.Exists(FilePath)) {
                using (var stream = File.OpenRead(FilePath))
                    loaded = (DewHeaterSettings)new XmlSerializer(typeof(DewHeaterSettings)).Deserialize(stream);
            }
            foreach (var property in typeof(DewHeaterSettings).GetProperties())
                property.SetValue(this, property.GetValue(loaded));
        }

        public void Save() {
            PathUtil.EnsureDirectoryExistsForFile(FilePath);
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(DewHeaterSettings)).Serialize(stream, this);
        }
    }
}
