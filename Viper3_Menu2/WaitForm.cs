/*
 * Builds a centered, fixed-size status window whose only content is one label, with no title-bar
 * buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Viper3_Menu2
{
    /// <summary>
    /// Shown while the touch-screen calibration is being saved.
    /// </summary>
    public class WaitForm : Form
    {
        public WaitForm()
        {
            Text = "Please Wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 100);
            ControlBox = false;
            // Dock Fill with MiddleCenter keeps the text centered across the whole 400 by 100
            // client area.
            Controls.Add(new Label { Text = "Saving the screen calibration, please wait.", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
