// Replacement for the maker's PWLibZed helpers, over ZedGraph's own API.
using PWLibForms;
using System.Drawing;
using ZedGraph;

namespace PWLibZed {
    public static class GraphTheme {
        public static void ApplyDarkMode(ZedGraphControl graph) {
            GraphPane pane = graph.GraphPane;
            pane.Fill = new Fill(WinFormsThemer.Back);
            pane.Chart.Fill = new Fill(Color.FromArgb(30, 30, 30));
            pane.Border.Color = pane.Chart.Border.Color = Color.Gray;
            pane.Legend.Fill = new Fill(WinFormsThemer.Back);
            pane.Legend.FontSpec.FontColor = WinFormsThemer.Fore;
            foreach (Axis axis in new Axis[] { pane.XAxis, pane.YAxis }) {
                axis.Color = axis.MajorTic.Color = axis.MinorTic.Color = Color.Gray;
                axis.MajorGrid.Color = Color.DimGray;
                axis.Title.FontSpec.FontColor = axis.Scale.FontSpec.FontColor = WinFormsThemer.Fore;
            }
            graph.Invalidate();
        }
    }

    public static class DateLabels {
        /// <summary>
        /// 24-hour date and time labels for every date scale made after this call.
        /// </summary>
        public static void SetDateLabelFormats() {
            Scale.Default.FormatDayDay = "yyyy-MM-dd";
            Scale.Default.FormatDayHour = "MM-dd HH:mm";
            Scale.Default.FormatHourHour = "HH:mm";
            Scale.Default.FormatHourMinute = "HH:mm";
            Scale.Default.FormatMinuteMinute = "HH:mm";
            Scale.Default.FormatMinuteSecond = "HH:mm:ss";
            Scale.Default.FormatSecondSecond = "HH:mm:ss";
        }
    }

    public static class CurveSelector {
        /// <summary>
        /// Shift-click selects a curve, with ZedGraph's own selection.
        /// </summary>
        public static void EnableCurveSelection(ZedGraphControl graph) {
            graph.IsEnableSelection = true;
        }
    }

    public static class ContextMenuAdditions {
        public static void AddToGraph(ZedGraphControl graph) {
            graph.ContextMenuBuilder += (sender, menu, mousePt, state) =>
                menu.Items.Add("Clear curve selection", null, (s, e) => {
                    sender.Selection.ClearSelection(sender.MasterPane);
                    sender.Invalidate();
                });
        }
    }
}
