/*
 * Shows an 800 by 600 blue window imitating a crash screen, with white text giving the stop code
 * and, when a failed module is passed, a line naming it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BeldaRex
{
	public class BlueScreenOfDeath : Form
	{
		public BlueScreenOfDeath() : this("CRITICAL_PROCESS_DIED", null)
		{
		}

		public BlueScreenOfDeath(string stopCode, string failedModule)
		{
			Text = "BeldaRex";
			Width = 800;
			Height = 600;
			BackColor = Color.FromArgb(0, 120, 215);

			Label messageLabel = new Label
			{
				Dock = DockStyle.Fill,
				ForeColor = Color.White,
				Font = new Font(FontFamily.GenericSansSerif, 16),
				Padding = new Padding(40),
				Text = ":(\n\nYour PC ran into a problem.\n\nStop code: " + stopCode
			};
			// With a null module the message ends at the stop code line.
			if (failedModule != null)
				messageLabel.Text += "\nWhat failed: " + failedModule;
			Controls.Add(messageLabel);
		}
	}
}
