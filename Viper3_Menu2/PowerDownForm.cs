/*
 * Builds a fixed-size, centered confirmation dialog whose OK and Cancel buttons carry DialogResult
 * values, so showing it modally closes it on either button and returns the choice with no click
 * handlers.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Viper3_Menu2
{
    /// <summary>
    /// Asks whether to power the Viper down: OK powers down, Cancel keeps it running.
    /// </summary>
    public class PowerDownForm : Form
    {
        public PowerDownForm()
        {
            Text = "Power Down";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 140);
            ControlBox = false;
            // The buttons mirror each other across the 400-pixel width: OK spans 90 to 190 and
            // Cancel spans 210 to 310, leaving 90 pixels on each side and a 20-pixel gap between
            // them.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(90, 90, 100, 36) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(210, 90, 100, 36) };
            Controls.Add(new Label { Text = "The ignition is off. Power down the Viper?", Bounds = new Rectangle(10, 20, 380, 50), TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter presses OK and Esc presses Cancel, which still works with the title-bar
            // buttons hidden.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
