// Replacement for the maker's PWLib and PWLibForms forms and controls: only the members
// DewHeaterManager calls.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PWLib.Forms {
    public static class InputPromptDialog {
        /// <summary>
        /// Asks for one number, starting at value. Cancel or text that is not a number gives 0.
        /// </summary>
        public static double GetSingleInput(string prompt, double value) {
            using (var form = new Form { Text = prompt, FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(260, 80), StartPosition = FormStartPosition.CenterParent })
            using (var textBox = new TextBox { Text = value.ToString(CultureInfo.InvariantCulture), Bounds = new Rectangle(10, 25, 240, 20) })
            using (var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(94, 52, 75, 23) })
            using (var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(175, 52, 75, 23) }) {
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Bounds = new Rectangle(10, 5, 240, 18) }, textBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                PWLibForms.WinFormsThemer.ApplyTheme(form);
                if (form.ShowDialog() != DialogResult.OK)
                    return 0;
                try {
                    return StringUtil.ParseDoubleStrict(textBox.Text.Replace(',', '.'));
                } catch (FormatException) {
                    return 0;
                }
            }
        }
    }
}

namespace PWLib.UserControls {
    /// <summary>
    /// A panel with a caption line and a border.
    /// </summary>
    public class ucGroupPanel : Panel {
        public string CaptionText { get; set; }
        public Font CaptionFont { get; set; }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            using (var pen = new Pen(ForeColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, CaptionText, CaptionFont ?? Font, new Point(4, 4), ForeColor);
        }
    }
}

namespace PWLibForms {
    public static class WinFormsThemer {
        public static readonly Color Back = Color.FromArgb(45, 45, 48);
        public static readonly Color ButtonBack = Color.FromArgb(63, 63, 70);
        public static readonly Color Fore = Color.Gainsboro;

        /// <summary>
        /// Dark colours on the control and all its children. A button gets the button colour back.
        /// </summary>
        public static void ApplyTheme(Control control) {
            control.BackColor = control is ButtonBase || control is TextBoxBase || control is ComboBox ? ButtonBack : Back;
            control.ForeColor = Fore;
            if (control is LinkLabel link)
                link.LinkColor = Color.LightSkyBlue;
            if (control is PropertyGrid grid) {
                grid.ViewBackColor = grid.HelpBackColor = ButtonBack;
                grid.ViewForeColor = grid.HelpForeColor = Fore;
                grid.LineColor = Back;
            }
            foreach (Control child in control.Controls)
                ApplyTheme(child);
        }
    }
}

namespace PWLibForms.Forms {
    public static class ThemedMessageBox {
        public static DialogResult ShowError(string text, string caption, MessageBoxButtons buttons) {
            return MessageBox.Show(text, caption, buttons, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Lists each notification's title and message, and shows itself when one arrives. Closing it
    /// only hides it.
    /// </summary>
    public class NotificationForm : Form {
        private readonly TextBox _list = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public NotificationForm() {
            Text = "Notifications";
            ClientSize = new Size(500, 200);
            Controls.Add(_list);
            PWLib.Notification.Posted += OnPosted;
        }

        void OnPosted(string level, string title, string message) {
            _list.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + level + ": " + title + Environment.NewLine + "    " + message + Environment.NewLine);
            Show();
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing) {
            PWLib.Notification.Posted -= OnPosted;
            base.Dispose(disposing);
        }
    }
}
