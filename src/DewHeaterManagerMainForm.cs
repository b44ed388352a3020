using PWLib;
using PWLib.ComWrappers.ASCOM;
using PWLib.ComboBoxItems;
using PWLib.Forms;
using PWLibForms;
using PWLibForms.Forms;
using PWLibZed;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ZedGraph;
using static PWLib.Notification;
using Label = System.Windows.Forms.Label;

namespace DewHeaterManager {
    public class DewHeaterManagerMainForm : Form {
        private bool _heater1On = false;
        private bool _heater2On = false;
        private bool _fansOn = false;

        /// <summary>
        /// Values are hours: 5.0 / 60 is about 0.0833 h. "Full range" and "Custom..." both carry 0
        /// and are told apart by reference in the selection handler.
        /// </summary>
        private ComboBoxItem _cbiTimeRangeFull = new ComboBoxItem("Full range", 0);
        private ComboBoxItem _cbiTimeRange5Minutes = new ComboBoxItem("5 minutes", 5.0 / 60);
        private ComboBoxItem _cbiTimeRange1Hours = new ComboBoxItem("1 hour", 1);
        private ComboBoxItem _cbiTimeRange6Hours = new ComboBoxItem("6 hour", 6);
        private ComboBoxItem _cbiTimeRange24Hours = new ComboBoxItem("24 hour", 24);
        private ComboBoxItem _cbiTimeRange48Hours = new ComboBoxItem("48 hour", 48);
        private ComboBoxItem _cbiTimeRangeCustom = new ComboBoxItem("Custom...", 0);

        String DataFolder = Path.Combine(PWLib.Paths.ZenbeTroHomeDir, "DewHeaterManager");

        private NotificationForm _notificationForm;
        private IAscomObservingConditions _obsConditions;
        private IAscomUtilities_Util _ascomUtil;
        private CsvWriter _csvWriter;

        private double _graphTimeRangeHours = 1;

        private LineItem _ambientLine;
        private LineItem _m1Line;
        private LineItem _m2Line;
        private LineItem _backplateLine;
        private LineItem _dewPointLine;
        private LineItem _m1HeaterLine;
        private LineItem _m2HeaterLine;
        private LineItem _m1FansLine;

        private LineItem[] _allLines;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxStatus;
        private System.Windows.Forms.CheckBox checkBoxConnectPwi3;
        private System.Windows.Forms.Timer timerRefresh;
        private System.Windows.Forms.Button buttonFansOn;
        private System.Windows.Forms.Button buttonFansOff;
        private System.Windows.Forms.Button buttonHeater1On;
        private System.Windows.Forms.Button buttonHeater1Off;
        private ZedGraph.ZedGraphControl graph;
        private System.Windows.Forms.CheckBox checkBoxRegulate;
        private Label label2;
        private Label label3;
        private Button buttonHeater2On;
        private Button buttonHeater2Off;
        private Label label4;
        private CheckBox checkBoxConnectWeatherDriver;
        private Button buttonUnzoom;
        private Label label5;
        private ComboBox comboBoxTimeRange;
        private Button buttonClearGraph;
        private LinkLabel linkLabelDataLog;
        private PWLib.UserControls.ucGroupPanel groupPanelManualControls;
        private Button buttonSettings;

        public DewHeaterManagerMainForm() {
            InitializeComponent();
            Text += AppVersion.ToString3(AppVersion.AssemblyVersion);

            _notificationForm = new NotificationForm();
            WinFormsThemer.ApplyTheme(_notificationForm);

            App.Settings.Load();

            try {
                _ascomUtil = AscomUtilities_Util.Create("ASCOM.Utilities.Util");
            } catch (Exception ex) {
                ThemedMessageBox.ShowError("Error initializing ASCOM.Utilities.Util:" + Environment.NewLine + ex, "", MessageBoxButtons.OK);
            }

            // The graph must exist before the combo boxes, because selecting the default range
            // redraws it.
            SetupGraph();
            SetupComboBoxes();

            WinFormsThemer.ApplyTheme(this);
            GraphTheme.ApplyDarkMode(graph);

            // One new log file is started per application run, named from the start time, so
            // earlier runs are never overwritten.
            String filename = "TempLog_" + Timestamp.Now.YearToSecond_FilenameSafe() + ".csv";
            String path = PWLib.PathUtil.CombinePaths(DataFolder, filename);
            linkLabelDataLog.Text = "";
            try {
                PathUtil.EnsureDirectoryExistsForFile(path);
                _csvWriter = new CsvWriter(path, false);
                linkLabelDataLog.Text = "Data logged to " + filename;
            } catch (Exception ex) {
                ThemedMessageBox.ShowError("Error creating CSV log: " + ex.Message, "", MessageBoxButtons.OK);
            }
        }

        void SetupGraph() {
            // Keeps the Unzoom button enabled only while the pane is zoomed.
            graph.ZoomEvent += (ZedGraphControl sender, ZoomState oldState, ZoomState newState) => EnableDisableZoomButton();
            EnableDisableZoomButton();

            GraphPane pane = graph.GraphPane;
            // Fixed font sizes stop labels shrinking or growing as the control is resized.
            pane.IsFontsScaled = false;
            ContextMenuAdditions.AddToGraph(graph);
            CurveSelector.EnableCurveSelection(graph);

            pane.XAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.Title.IsVisible = false;
            pane.XAxis.Title.Text = "Time";
            pane.XAxis.Type = AxisType.Date;
            pane.XAxis.Scale.MajorUnit = DateUnit.Hour;
            DateLabels.SetDateLabelFormats();

            pane.YAxis.Title.Text = "Temperature (C)";

            Color ambientColor = Color.FromArgb(0xDC, 0x88, 0xF5);
            Color m1Color = Color.FromArgb(0xFE, 0xEA, 0x60);
            Color m2Color = Color.FromArgb(0x98, 0xC0, 0x5C);
            Color backplateColor = Color.FromArgb(0xF2, 0xA1, 0x86);
            Color dewPointColor = Color.Cyan;
            Color m1HeaterColor = Color.Red;
            Color m2HeaterColor = Color.Red;
            Color m1FansColor = Color.FromArgb(65, 150, 236);

            _ambientLine = pane.AddCurve("Ambient", null, ambientColor);
            _ambientLine.Symbol.IsVisible = false;
            _m1Line = pane.AddCurve("Primary", null, m1Color);
            _m1Line.Symbol.IsVisible = false;
            _m2Line = pane.AddCurve("Secondary", null, m2Color);
            _m2Line.Symbol.IsVisible = false;
            _backplateLine = pane.AddCurve("Backplate", null, backplateColor);
            _backplateLine.Symbol.IsVisible = false;
            _dewPointLine = pane.AddCurve("Dew point", null, dewPointColor);
            _dewPointLine.Symbol.IsVisible = false;
            _m1HeaterLine = pane.AddCurve("Heater", null, m1HeaterColor);
            _m1HeaterLine.Symbol.IsVisible = false;
            _m1HeaterLine.Line.Width = 7;
            // The second heater curve has no legend label, so the legend shows a single "Heater"
            // entry for both.
            _m2HeaterLine = pane.AddCurve(null, null, m2HeaterColor);
            _m2HeaterLine.Symbol.IsVisible = false;
            _m2HeaterLine.Line.Width = 7;
            _m1FansLine = pane.AddCurve("Fans", null, m1FansColor);
            _m1FansLine.Symbol.IsVisible = false;
            _m1FansLine.Line.Width = 7;

            _allLines = new LineItem[] {_ambientLine, _m1Line, _m2Line, _backplateLine, _dewPointLine, _m1HeaterLine, _m2HeaterLine, _m1FansLine };
        }

        /// <summary>
        /// A range of 0 hours lets ZedGraph fit all the data. Any other value shows the last N
        /// hours up to now. Nothing changes while the user is zoomed in, so a zoom isn't undone by
        /// the next tick.
        /// </summary>
        void UpdateXAxisRange() {
            GraphPane pane = graph.GraphPane;
            Scale scale = pane.XAxis.Scale;

            if (!pane.IsZoomed) {
                if (_graphTimeRangeHours == 0) {
                    scale.MinAuto = true;
                    scale.MaxAuto = true;
                } else {
                    DateTime now = DateTime.Now;
                    DateTime start = now - TimeSpan.FromHours(_graphTimeRangeHours);

                    scale.Max = now.ToOADate();
                    scale.Min = start.ToOADate();
                }
            }
        }

        void SetupComboBoxes() {
            comboBoxTimeRange.Items.AddRange(new object[] { _cbiTimeRangeFull, _cbiTimeRange5Minutes, _cbiTimeRange1Hours, _cbiTimeRange6Hours, _cbiTimeRange24Hours, _cbiTimeRange48Hours, _cbiTimeRangeCustom });
            // Setting the selection raises SelectedIndexChanged, which uses the graph. That is why
            // this runs after SetupGraph.
            comboBoxTimeRange.SelectedItem = _cbiTimeRange5Minutes;
        }

        double GetTemperature(string xml, string name) {
            return GetValue(xml, "//system/status/temperature/" + name);
        }

        void HeaterOn(int heaterIndex, int powerPercent) {
            // The on flag is set only after the request returns without throwing. A failed command
            // therefore leaves the flag, the plot and the CSV showing the previous state.
            Pwi3Request("?device=heater&index=" + heaterIndex + "&mode=on&power=" + powerPercent);
            if (heaterIndex == 0) {
                _heater1On = true;
            } else {
                _heater2On = true;
            }
        }

        void HeaterOff(int heaterIndex) {
            Pwi3Request("?device=heater&index=" + heaterIndex + "&mode=off");
            if (heaterIndex == 0) {
                _heater1On = false;
            } else {
                _heater2On = false;
            }
        }

        void FansOn() {
            Pwi3Request("?device=fans&mode=normal");
            _fansOn = true;
        }

        void FansOff() {
            Pwi3Request("?device=fans&mode=off");
            _fansOn = false;
        }

        /// <summary>
        /// Returns -999 when the node is absent and -998 when its text doesn't parse. Callers
        /// accept a value only when it is above -100, so both codes are treated as "no reading" and
        /// a real temperature is never confused with them.
        /// </summary>
        static double GetValue(string xml, string path) {
            var xmlDoc = new XmlDocument();
            // With no resolver, the document can't make the parser fetch external DTDs or
            // entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            XmlNode node = xmlDoc.SelectSingleNode(path);
            if (node == null)
                return -999;

            try {
                // A decimal comma is read as a point, so "12,5" parses as 12.5 whatever the number
                // format of the sending side.
                String text = node.InnerText.Replace(',', '.');
                return StringUtil.ParseDoubleStrict(text);
            } catch {
                return -998;
            }
        }

        string HttpGetStatus() {
            return Pwi3Request("?");
        }

        /// <summary>
        /// All PWI3 commands are query strings beginning with "?" on the local PWI3 HTTP port.
        /// </summary>
        string Pwi3Request(string path) {
            var url = MakeUrl(path);
            // The request times out after 5 s. That is longer than the 2 s tick, and an exception
            // here reaches the callers' handlers.
            return WebUtils.HttpGetString(url, 5000);
        }

        string MakeUrl(string path) {
            return string.Format("http://127.0.0.1:55555/" + path);
        }

        /// <summary>
        /// ZedGraph treats a point at double.MaxValue as missing and breaks the curve there. Only
        /// one marker is added per outage: nothing is added to an empty curve, and nothing if the
        /// last point is already a gap, so repeated failed ticks don't grow the point list.
        /// </summary>
        void AddOneMissingPoint(LineItem line) {
            if (line.Points.Count == 0) return;
            PointPair last = line.Points[line.Points.Count - 1];
            if (last.X == double.MaxValue) return;
            line.AddPoint(double.MaxValue, double.MaxValue);
        }

        void EnableDisableZoomButton() {
            buttonUnzoom.Enabled = graph.GraphPane.IsZoomed;
        }

        /// <summary>
        /// Runs every 2 s. It reads the weather station, then PWI3, then redraws, regulates and
        /// appends a CSV row. Each reading starts as -999 so a missing source is logged and skipped
        /// by the &gt; -100 checks.
        /// </summary>
        private void timerRefresh_Tick(object sender, EventArgs e) {
            StringBuilder status = new StringBuilder();
            var now = new ZedGraph.XDate(DateTime.Now);

            double primary = -999;
            double ambient = -999;
            double secondary = -999;
            double backplate = -999;
            double ambientDt = -999;
            double wxTemperature = -999;
            double humidity = -999;
            double dewPoint = -999;
            bool weatherDataAvailable = false;

            try {
                if (_obsConditions?.Connected == true) {
                    wxTemperature = _obsConditions.Temperature;
                    humidity = _obsConditions.Humidity;

                    // Dew point comes from the station's humidity and temperature through the
                    // ASCOM utility. It is only drawn and used for regulation while the station is
                    // connected; otherwise it stays at -999.
                    dewPoint = _ascomUtil.Humidity2DewPoint(humidity, wxTemperature);
                    weatherDataAvailable = true;

                    status.AppendLine($"WxTemperature: {wxTemperature:0.00} C");
                    status.AppendLine($"Humidity:      {humidity:0.0}%");
                    status.AppendLine($"Dew point:     {dewPoint:0.00} C");

                    _dewPointLine.AddPoint(now, dewPoint);
                }
            } catch (Exception ex) {
                // The reference is cleared before unticking, so the CheckedChanged handler finds
                // nothing to disconnect.
                _obsConditions = null;
                PWLib.Notification.Error("Error updating weather station status", ex.Message);
                checkBoxConnectWeatherDriver.Checked = false;
                return;
            }

            // These are the -999 starting values, so a disconnected station or a negative humidity
            // ends the dew-point curve with a single gap marker instead of joining old and new
            // points across the outage.
            if (wxTemperature < -100 || humidity < 0)
                AddOneMissingPoint(_dewPointLine);

            if (checkBoxConnectPwi3.Checked) {
                try {
                    String xmlStatus = HttpGetStatus();

                    primary = GetTemperature(xmlStatus, "primary");
                    ambient = GetTemperature(xmlStatus, "ambient_efa");
                    secondary = GetTemperature(xmlStatus, "secondary");
                    backplate = GetTemperature(xmlStatus, "primary_backplate");
                    ambientDt = GetTemperature(xmlStatus, "ambient_delta_t");

                    // Valid readings are plotted at the current time, and anything at -100 or
                    // below ends the curve with one gap.
                    void AppendTemp(LineItem line, double value) {
                        if (value > -100)
                            line.AddPoint(now, value);
                        else
                            AddOneMissingPoint(line);
                    }

                    AppendTemp(_ambientLine, ambient);
                    AppendTemp(_m1Line, primary);
                    AppendTemp(_m2Line, secondary);
                    AppendTemp(_backplateLine, backplate);

                    // The heater and fan curves are drawn along the mirror's own temperature,
                    // using thick lines, so "on" periods appear as a highlighted band over the
                    // mirror curve. When the output is off, the curve just ends with a gap.
                    if (primary > -100 && _heater1On) {
                        _m1HeaterLine.AddPoint(now, primary);
                    } else {
                        AddOneMissingPoint(_m1HeaterLine);
                    }
                    if (secondary > -100 && _heater2On) {
                        _m2HeaterLine.AddPoint(now, secondary);
                    } else {
                        AddOneMissingPoint(_m2HeaterLine);
                    }
                    if (primary > -100 && _fansOn) {
                        _m1FansLine.AddPoint(now, primary);
                    } else {
                        AddOneMissingPoint(_m1FansLine);
                    }

                    string heaterStatus = (_heater1On ? "On" : "Off");
                    string heater2Status = (_heater2On ? "On" : "Off");
                    string fansStatus = (_fansOn ? "On" : "Off");

                    string tempDelta = "";
                    string temp2Delta = "";
                    if (weatherDataAvailable) {
                        // Margins to the dew point and ambient, always signed. For example,
                        // primary 5.3 C, dew point 2.1 C and ambient 5.8 C give "(DP+3.2 )".
                        tempDelta = string.Format("(DP{0:+0.0;-0.0} A{1:+0.0;-0.0})", primary - dewPoint, primary - ambient);
                        temp2Delta = string.Format("(DP{0:+0.0;-0.0} A{1:+0.0;-0.0})", secondary - dewPoint, secondary - ambient);
                    }

                    status.AppendLine($"Ambient (EFA): {ambient:0.00} C");
                    status.AppendLine($"Ambient (DT):  {ambientDt:0.00} C");
                    status.AppendLine($"Primary:       {primary:0.00} C {tempDelta}");
                    status.AppendLine($"Secondary:     {secondary:0.00} C {temp2Delta}");
                    status.AppendLine($"Backplate:     {backplate:0.00} C");
                    status.AppendLine("Heater1:       " + heaterStatus);
                    status.AppendLine("Heater2:       " + heater2Status);
                    status.AppendLine("Fans:          " + fansStatus);
                } catch (Exception ex) {
                    PWLib.Notification.Error("Error updating PWI3 status", ex.Message);
                    checkBoxConnectPwi3.Checked = false;
                    return;
                }

                UpdateHeaterControlBackColor(_heater1On, buttonHeater1On, buttonHeater1Off);
                UpdateHeaterControlBackColor(_heater2On, buttonHeater2On, buttonHeater2Off);
                UpdateHeaterControlBackColor(_fansOn, buttonFansOn, buttonFansOff);
            }

            // The axis range is recomputed each tick, so a fixed window slides with the clock.
            UpdateXAxisRange();

            graph.AxisChange();
            graph.Invalidate();

            if (checkBoxRegulate.Checked) {
                try {
                    // Manual buttons are disabled while regulating, because the next tick would
                    // override them anyway.
                    groupPanelManualControls.Enabled = false;

                    double dpDeltaM1 = App.Settings.HeaterDewPointDeltaC;
                    double dpDeltaM2 = App.Settings.HeaterDewPointDeltaC;
                    double ambientDeltaM1 = App.Settings.HeaterAmbientDeltaC;
                    double ambientDeltaM2 = App.Settings.HeaterAmbientDeltaC;
                    // Hysteresis margin. An output that is already on must clear its threshold by
                    // one more degree before it switches off. For example, with a dew-point delta
                    // of 2 C and heater 1 on, the limit becomes 3 C: the heater turns on below 2 C
                    // of margin and stays on until the margin reaches 3 C, so it doesn't chatter
                    // every tick.
                    double hysteresisC = 1.0;
                    double ambientDeltaFans = App.Settings.FansAmbientDeltaC;

                    if (_heater1On) {
                        dpDeltaM1 += hysteresisC;
                        ambientDeltaM1 += hysteresisC;
                    }
                    if (_heater2On) {
                        dpDeltaM2 += hysteresisC;
                        ambientDeltaM2 += hysteresisC;
                    }

                    // For the fans the margin is raised while they are off, so the fans need 1 C
                    // more before starting than they need to keep running.
                    if (!_fansOn) {
                        ambientDeltaFans += hysteresisC;
                    }

                    bool heaterOn1 = false;
                    bool heaterOn2 = false;
                    bool fansOn = false;

                    // The dew-point and ambient rules are OR-ed. Either enabled rule can turn a
                    // heater on, and a rule is skipped when either of its readings is a
                    // -100-or-below code.
                    if (App.Settings.HeatRelativeToDewPoint) {
                        if (primary > -100 && dewPoint > -100) {
                            if (primary - dewPoint < dpDeltaM1)
                                heaterOn1 = true;
                        }
                    }

                    if (App.Settings.HeatRelativeToAmbient) {
                        if (primary > -100 && ambient > -100) {
                            if (primary - ambient < ambientDeltaM1) {
                                heaterOn1 = true;
                            }
                        }
                    }

                    if (App.Settings.HeatRelativeToDewPoint) {
                        if (dewPoint > -100 && secondary > -100) {
                            if (secondary - dewPoint < dpDeltaM2)
                                heaterOn2 = true;
                        }
                    }

                    if (App.Settings.HeatRelativeToAmbient) {
                        if (ambient > -100 && secondary > -100) {
                            if (secondary - ambient < ambientDeltaM2) {
                                heaterOn2 = true;
                            }
                        }
                    }

                    // Note this bit must come after temperature regulation for the heaters.
                    if (!heaterOn1) {
                        if (App.Settings.CoolRelativeToAmbient) {
                            if (ambient > -100 && primary > -100) {
                                // Fans run only when the primary is well clear of every enabled
                                // heating threshold, by one degree beyond the heater limit. This
                                // way cooling never pushes the mirror straight back into the
                                // heating band. For example, with an ambient delta of 1 C (heater
                                // off), fans need primary - ambient > 2 C, and also to exceed the
                                // fan delta itself.
                                if ((!App.Settings.HeatRelativeToAmbient || (primary - ambient > ambientDeltaM1 + 1)) &&
                                    (!App.Settings.HeatRelativeToDewPoint || (primary - dewPoint > dpDeltaM1 + 1)) &&
                                    primary - ambient > ambientDeltaFans)
                                    fansOn = true;
                            }
                        }
                    }

                    // Commands are sent on every tick, even when the state hasn't changed. The
                    // on/off flags follow what was last requested, so the next tick's hysteresis
                    // and plot reflect it.
                    if (heaterOn1)
                        HeaterOn(0, (int)App.Settings.PrimaryDutyCyclePercent);
                    else
                        HeaterOff(0);
                    if (heaterOn2)
                        HeaterOn(1, (int)App.Settings.SecondaryDutyCyclePercent);
                    else
                        HeaterOff(1);
                    if (fansOn)
                        FansOn();
                    else
                        FansOff();
                } catch (Exception ex) {
                    // Any failure while switching stops regulation and leaves outputs in whatever
                    // state the last successful command set.
                    checkBoxRegulate.Checked = false;
                    PWLib.Notification.Error("Error performing temperature regulation", ex.Message, ex);
                }
            } else {
                groupPanelManualControls.Enabled = true;
            }

            textBoxStatus.Text = status.ToString();

            // A row is written every tick, even with sources disconnected. Those columns then hold
            // -999, and the last four columns are 0/1 flags.
            if (_csvWriter != null) {
                _csvWriter.WriteHeaderOnce(new string[] { "Local time", "Ambient_EFA", "Ambient_DT", "Primary", "Secondary", "Backplate", "Humidity", "Weather station temperature", "Dew point", "Heater1", "Heater2", "Fans", "IsRegulating" });
                _csvWriter.WriteLine(new object[] {
                Timestamp.Now.YearToMillisecond_FilenameSafe(),
                StringUtil.FormatDoubleStrict(ambient, "0.000"),
                StringUtil.FormatDoubleStrict(ambientDt, "0.000"),
                StringUtil.FormatDoubleStrict(primary, "0.000"),
                StringUtil.FormatDoubleStrict(secondary, "0.000"),
                StringUtil.FormatDoubleStrict(backplate, "0.000"),
                StringUtil.FormatDoubleStrict(humidity, "0.0"),
                StringUtil.FormatDoubleStrict(wxTemperature, "0.000"),
                StringUtil.FormatDoubleStrict(dewPoint, "0.000"),
                (_heater1On ? 1 : 0),
                (_heater2On ? 1 : 0),
                (_fansOn ? 1 : 0),
                (checkBoxRegulate.Checked ? 1 : 0),
            });
            }
        }

        private void buttonFansOn_Click(object sender, EventArgs e) {
            try {
                FansOn();
            } catch (Exception ex) {
                PWLib.Notification.Warning("Error turning on fans", ex.Message);
            }
        }

        private void buttonFansOff_Click(object sender, EventArgs e) {
            try {
                FansOff();
            } catch (Exception ex) {
                PWLib.Notification.Warning("Error turning off fans", ex.Message);
            }
        }

        private void buttonHeater1On_Click(object sender, EventArgs e) {
            try {
                HeaterOn(0, 100);
            } catch (Exception ex) {
                PWLib.Notification.Warning("Error turning on heater", ex.Message);
            }
        }

        private void buttonHeater1Off_Click(object sender, EventArgs e) {
            try {
                HeaterOff(0);
            } catch (Exception ex) {
                PWLib.Notification.Warning("Error turning off heater", ex.Message);
            }
        }

        private void buttonHeater2On_Click(object sender, EventArgs e) {
            try {
                HeaterOn(1, 100);
            } catch (Exception ex) {
                PWLib.Notification.Warning("Error turning on heater", ex.Message);
            }
        }

        private void buttonHeater2Off_Click(object sender, EventArgs e) {
            try {
                HeaterOff(1);
            } catch (Exception ex) {
                textBoxStatus.Text = "Error turning off heater: " + ex.ToString();
            }
        }

        private void checkBoxConnectWeatherDriver_CheckedChanged(object sender, EventArgs e) {
            if (checkBoxConnectWeatherDriver.Checked) {
                string ascomDriverName = App.Settings.AscomWeatherDriver;
                try {
                    _obsConditions = AscomObservingConditions.Create(ascomDriverName);
                    _obsConditions.Connected = true;
                } catch (Exception ex) {
                    _obsConditions = null;
                    checkBoxConnectWeatherDriver.Checked = false;
                    ThemedMessageBox.ShowError("Error connecting to ASCOM driver " + ascomDriverName + ": " + ex.Message, "", MessageBoxButtons.OK);
                }
            } else {
                // Unticking releases the driver. The next tick sees null and records no weather
                // data.
                if (_obsConditions != null) {
                    _obsConditions.Connected = false;
                    _obsConditions = null;
                }
            }
        }

        /// <summary>
        /// Clearing all curves also resets zoom, so the axis falls back to the selected time range.
        /// </summary>
        private void buttonClearGraph_Click(object sender, EventArgs e) {
            foreach (var it in _allLines)
                it.Clear();

            UnzoomGraph();
            graph.AxisChange();
            graph.Invalidate();
        }

        private void buttonUnzoom_Click(object sender, EventArgs e) {
            UnzoomGraph();
            graph.AxisChange();
            graph.Invalidate();
        }

        private void comboBoxTimeRange_SelectedIndexChanged(object sender, EventArgs e) {
            UnzoomGraph();
            // A custom value of zero or less, or a cancelled prompt, keeps the previous range.
            if (comboBoxTimeRange.SelectedItem == _cbiTimeRangeCustom) {
                var t = PWLib.Forms.InputPromptDialog.GetSingleInput("Number of hours to display:", _graphTimeRangeHours);
                if (t > 0) {
                    _graphTimeRangeHours = t;
                }
            } else
                _graphTimeRangeHours = ((ComboBoxItem<double>)comboBoxTimeRange.SelectedItem).Value;

            UpdateXAxisRange();
            graph.AxisChange();
            graph.Invalidate();
        }

        void UnzoomGraph() {
            graph.ZoomOutAll(graph.GraphPane);
            UpdateXAxisRange();
        }

        private void linkLabelDataLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                PWLib.ProcessUtils.NavigateTo(DataFolder);
            } catch (Exception ex) {
                ThemedMessageBox.ShowError(ex.Message, "", MessageBoxButtons.OK);
            }
        }

        private void buttonSettings_Click(object sender, EventArgs e) {
            using (var dlg = new DewHeaterSettingsForm()) {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Connections are ticked before regulation, so the first regulated tick can already have
        /// data. Each tick raises its own CheckedChanged handler.
        /// </summary>
        private void DewHeaterManagerMainForm_Load(object sender, EventArgs e) {
            if (App.Settings.AutoConnectPwi3) {
                checkBoxConnectPwi3.Checked = true;
            }
            if (App.Settings.AutoConnectWeatherStation) {
                checkBoxConnectWeatherDriver.Checked = true;
            }
            if (App.Settings.AutoEnableTemperatureRegulation) {
                checkBoxRegulate.Checked = true;
            }
        }

        /// <summary>
        /// Connecting first switches everything off. This both syncs the local flags with the
        /// hardware and acts as a reachability test, since an exception unticks the box.
        /// </summary>
        private void checkBoxConnectPwi3_CheckedChanged(object sender, EventArgs e) {
            if (checkBoxConnectPwi3.Checked) {
                try {
                    // Turn off the heaters and fans.
                    HeaterOff(0);
                    HeaterOff(1);
                    FansOff();
                } catch (Exception ex) {
                    checkBoxConnectPwi3.Checked = false;
                    PWLib.Notification.Error("Error connecting to PWI3. Is it running?", ex.Message);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// The active state is highlighted, goldenrod for on and red for off. The other button gets
        /// the theme colours back.
        /// </summary>
        internal static void UpdateHeaterControlBackColor(bool isOn, Button onButton, Button offButton) {
            if (isOn) {
                onButton.BackColor = Color.Goldenrod;
                WinFormsThemer.ApplyTheme(offButton);
            } else {
                WinFormsThemer.ApplyTheme(onButton);
                offButton.BackColor = Color.Red;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.textBoxStatus = new System.Windows.Forms.TextBox();
            this.checkBoxConnectPwi3 = new System.Windows.Forms.CheckBox();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.graph = new ZedGraph.ZedGraphControl();
            this.checkBoxRegulate = new System.Windows.Forms.CheckBox();
            this.checkBoxConnectWeatherDriver = new System.Windows.Forms.CheckBox();
            this.buttonUnzoom = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.comboBoxTimeRange = new System.Windows.Forms.ComboBox();
            this.buttonClearGraph = new System.Windows.Forms.Button();
            this.linkLabelDataLog = new System.Windows.Forms.LinkLabel();
            this.buttonSettings = new System.Windows.Forms.Button();
            this.groupPanelManualControls = new PWLib.UserControls.ucGroupPanel();
            this.buttonFansOn = new System.Windows.Forms.Button();
            this.buttonHeater1On = new System.Windows.Forms.Button();
            this.buttonHeater2On = new System.Windows.Forms.Button();
            this.buttonHeater1Off = new System.Windows.Forms.Button();
            this.buttonHeater2Off = new System.Windows.Forms.Button();
            this.buttonFansOff = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupPanelManualControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxStatus
            // 
            this.textBoxStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxStatus.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxStatus.Location = new System.Drawing.Point(12, 237);
            this.textBoxStatus.Multiline = true;
            this.textBoxStatus.Name = "textBoxStatus";
            this.textBoxStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxStatus.Size = new System.Drawing.Size(242, 198);
            this.textBoxStatus.TabIndex = 3;
            this.textBoxStatus.WordWrap = false;
            // 
            // checkBoxConnectPwi3
            // 
            this.checkBoxConnectPwi3.AutoSize = true;
            this.checkBoxConnectPwi3.Location = new System.Drawing.Point(15, 69);
            this.checkBoxConnectPwi3.Name = "checkBoxConnectPwi3";
            this.checkBoxConnectPwi3.Size = new System.Drawing.Size(108, 17);
            this.checkBoxConnectPwi3.TabIndex = 4;
            this.checkBoxConnectPwi3.Text = "Connect to PWI3";
            this.checkBoxConnectPwi3.UseVisualStyleBackColor = true;
            this.checkBoxConnectPwi3.CheckedChanged += new System.EventHandler(this.checkBoxConnectPwi3_CheckedChanged);
            // 
            // timerRefresh
            // 
            this.timerRefresh.Enabled = true;
            this.timerRefresh.Interval = 2000;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // graph
            // 
            this.graph.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graph.Location = new System.Drawing.Point(260, 36);
            this.graph.Name = "graph";
            this.graph.ScrollGrace = 0D;
            this.graph.ScrollMaxX = 0D;
            this.graph.ScrollMaxY = 0D;
            this.graph.ScrollMaxY2 = 0D;
            this.graph.ScrollMinX = 0D;
            this.graph.ScrollMinY = 0D;
            this.graph.ScrollMinY2 = 0D;
            this.graph.Size = new System.Drawing.Size(664, 399);
            this.graph.TabIndex = 6;
            this.graph.UseExtendedPrintDialog = true;
            // 
            // checkBoxRegulate
            // 
            this.checkBoxRegulate.AutoSize = true;
            this.checkBoxRegulate.Location = new System.Drawing.Point(15, 92);
            this.checkBoxRegulate.Name = "checkBoxRegulate";
            this.checkBoxRegulate.Size = new System.Drawing.Size(133, 17);
            this.checkBoxRegulate.TabIndex = 4;
            this.checkBoxRegulate.Text = "Regulate temperatures";
            this.checkBoxRegulate.UseVisualStyleBackColor = true;
            // 
            // checkBoxConnectWeatherDriver
            // 
            this.checkBoxConnectWeatherDriver.AutoSize = true;
            this.checkBoxConnectWeatherDriver.Location = new System.Drawing.Point(15, 44);
            this.checkBoxConnectWeatherDriver.Name = "checkBoxConnectWeatherDriver";
            this.checkBoxConnectWeatherDriver.Size = new System.Drawing.Size(148, 17);
            this.checkBoxConnectWeatherDriver.TabIndex = 4;
            this.checkBoxConnectWeatherDriver.Text = "Connect to weather driver";
            this.checkBoxConnectWeatherDriver.UseVisualStyleBackColor = true;
            this.checkBoxConnectWeatherDriver.CheckedChanged += new System.EventHandler(this.checkBoxConnectWeatherDriver_CheckedChanged);
            // 
            // buttonUnzoom
            // 
            this.buttonUnzoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUnzoom.Location = new System.Drawing.Point(768, 7);
            this.buttonUnzoom.Name = "buttonUnzoom";
            this.buttonUnzoom.Size = new System.Drawing.Size(75, 23);
            this.buttonUnzoom.TabIndex = 27;
            this.buttonUnzoom.Text = "Unzoom";
            this.buttonUnzoom.UseVisualStyleBackColor = true;
            this.buttonUnzoom.Click += new System.EventHandler(this.buttonUnzoom_Click);
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(572, 12);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(63, 13);
            this.label5.TabIndex = 26;
            this.label5.Text = "Time range:";
            // 
            // comboBoxTimeRange
            // 
            this.comboBoxTimeRange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTimeRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTimeRange.FormattingEnabled = true;
            this.comboBoxTimeRange.Location = new System.Drawing.Point(641, 9);
            this.comboBoxTimeRange.Name = "comboBoxTimeRange";
            this.comboBoxTimeRange.Size = new System.Drawing.Size(121, 21);
            this.comboBoxTimeRange.TabIndex = 25;
            this.comboBoxTimeRange.SelectedIndexChanged += new System.EventHandler(this.comboBoxTimeRange_SelectedIndexChanged);
            // 
            // buttonClearGraph
            // 
            this.buttonClearGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearGraph.Location = new System.Drawing.Point(849, 7);
            this.buttonClearGraph.Name = "buttonClearGraph";
            this.buttonClearGraph.Size = new System.Drawing.Size(75, 23);
            this.buttonClearGraph.TabIndex = 24;
            this.buttonClearGraph.Text = "Clear graph";
            this.buttonClearGraph.UseVisualStyleBackColor = true;
            this.buttonClearGraph.Click += new System.EventHandler(this.buttonClearGraph_Click);
            // 
            // linkLabelDataLog
            // 
            this.linkLabelDataLog.AutoSize = true;
            this.linkLabelDataLog.Location = new System.Drawing.Point(257, 12);
            this.linkLabelDataLog.Name = "linkLabelDataLog";
            this.linkLabelDataLog.Size = new System.Drawing.Size(154, 13);
            this.linkLabelDataLog.TabIndex = 28;
            this.linkLabelDataLog.TabStop = true;
            this.linkLabelDataLog.Text = "Data logged to 2021-10-19.csv";
            this.linkLabelDataLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDataLog_LinkClicked);
            // 
            // buttonSettings
            // 
            this.buttonSettings.Location = new System.Drawing.Point(12, 12);
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Size = new System.Drawing.Size(91, 23);
            this.buttonSettings.TabIndex = 24;
            this.buttonSettings.Text = "Settings...";
            this.buttonSettings.UseVisualStyleBackColor = true;
            this.buttonSettings.Click += new System.EventHandler(this.buttonSettings_Click);
            // 
            // groupPanelManualControls
            // 
            this.groupPanelManualControls.CaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupPanelManualControls.CaptionText = "Manual control";
            this.groupPanelManualControls.Controls.Add(this.buttonFansOn);
            this.groupPanelManualControls.Controls.Add(this.buttonHeater1On);
            this.groupPanelManualControls.Controls.Add(this.buttonHeater2On);
            this.groupPanelManualControls.Controls.Add(this.buttonHeater1Off);
            this.groupPanelManualControls.Controls.Add(this.buttonHeater2Off);
            this.groupPanelManualControls.Controls.Add(this.buttonFansOff);
            this.groupPanelManualControls.Controls.Add(this.label2);
            this.groupPanelManualControls.Controls.Add(this.label3);
            this.groupPanelManualControls.Controls.Add(this.label4);
            this.groupPanelManualControls.Location = new System.Drawing.Point(12, 115);
            this.groupPanelManualControls.Name = "groupPanelManualControls";
            this.groupPanelManualControls.Padding = new System.Windows.Forms.Padding(3);
            this.groupPanelManualControls.Size = new System.Drawing.Size(242, 116);
            this.groupPanelManualControls.TabIndex = 29;
            // 
            // buttonFansOn
            // 
            this.buttonFansOn.Location = new System.Drawing.Point(73, 23);
            this.buttonFansOn.Name = "buttonFansOn";
            this.buttonFansOn.Size = new System.Drawing.Size(75, 23);
            this.buttonFansOn.TabIndex = 0;
            this.buttonFansOn.Text = "On";
            this.buttonFansOn.UseVisualStyleBackColor = true;
            this.buttonFansOn.Click += new System.EventHandler(this.buttonFansOn_Click);
            // 
            // buttonHeater1On
            // 
            this.buttonHeater1On.Location = new System.Drawing.Point(73, 52);
            this.buttonHeater1On.Name = "buttonHeater1On";
            this.buttonHeater1On.Size = new System.Drawing.Size(75, 23);
            this.buttonHeater1On.TabIndex = 0;
            this.buttonHeater1On.Text = "On";
            this.buttonHeater1On.UseVisualStyleBackColor = true;
            this.buttonHeater1On.Click += new System.EventHandler(this.buttonHeater1On_Click);
            // 
            // buttonHeater2On
            // 
            this.buttonHeater2On.Location = new System.Drawing.Point(73, 81);
            this.buttonHeater2On.Name = "buttonHeater2On";
            this.buttonHeater2On.Size = new System.Drawing.Size(75, 23);
            this.buttonHeater2On.TabIndex = 0;
            this.buttonHeater2On.Text = "On";
            this.buttonHeater2On.UseVisualStyleBackColor = true;
            this.buttonHeater2On.Click += new System.EventHandler(this.buttonHeater2On_Click);
            // 
            // buttonHeater1Off
            // 
            this.buttonHeater1Off.Location = new System.Drawing.Point(154, 52);
            this.buttonHeater1Off.Name = "buttonHeater1Off";
            this.buttonHeater1Off.Size = new System.Drawing.Size(75, 23);
            this.buttonHeater1Off.TabIndex = 0;
            this.buttonHeater1Off.Text = "Off";
            this.buttonHeater1Off.UseVisualStyleBackColor = true;
            this.buttonHeater1Off.Click += new System.EventHandler(this.buttonHeater1Off_Click);
            // 
            // buttonHeater2Off
            // 
            this.buttonHeater2Off.Location = new System.Drawing.Point(154, 81);
            this.buttonHeater2Off.Name = "buttonHeater2Off";
            this.buttonHeater2Off.Size = new System.Drawing.Size(75, 23);
            this.buttonHeater2Off.TabIndex = 0;
            this.buttonHeater2Off.Text = "Off";
            this.buttonHeater2Off.UseVisualStyleBackColor = true;
            this.buttonHeater2Off.Click += new System.EventHandler(this.buttonHeater2Off_Click);
            // 
            // buttonFansOff
            // 
            this.buttonFansOff.Location = new System.Drawing.Point(154, 23);
            this.buttonFansOff.Name = "buttonFansOff";
            this.buttonFansOff.Size = new System.Drawing.Size(75, 23);
            this.buttonFansOff.TabIndex = 0;
            this.buttonFansOff.Text = "Off";
            this.buttonFansOff.UseVisualStyleBackColor = true;
            this.buttonFansOff.Click += new System.EventHandler(this.buttonFansOff_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 28);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Fans:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 57);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "M1 Heater:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 86);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "M2 Heater:";
            // 
            // DewHeaterManagerMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(936, 447);
            this.Controls.Add(this.groupPanelManualControls);
            this.Controls.Add(this.linkLabelDataLog);
            this.Controls.Add(this.buttonUnzoom);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBoxTimeRange);
            this.Controls.Add(this.buttonSettings);
            this.Controls.Add(this.buttonClearGraph);
            this.Controls.Add(this.graph);
            this.Controls.Add(this.checkBoxRegulate);
            this.Controls.Add(this.checkBoxConnectWeatherDriver);
            this.Controls.Add(this.checkBoxConnectPwi3);
            this.Controls.Add(this.textBoxStatus);
            this.Name = "DewHeaterManagerMainForm";
            this.Text = "Dew Heater Manager";
            this.Load += new System.EventHandler(this.DewHeaterManagerMainForm_Load);
            this.groupPanelManualControls.ResumeLayout(false);
            this.groupPanelManualControls.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
