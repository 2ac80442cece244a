/*
 * A plain-text editor with File menu commands for New, Open, Save and Exit. currentFile ties them
 * together: empty means the text has no file yet, so Save first asks for a path. Open and a first
 * successful Save set it, New clears it, and the window title shows its file name.
 */
using System;
using System.IO;
using System.Windows.Forms;

public class RalrizoNotepad : BaseForm
{
	private RichTextBox textBox;
	private string currentFile = "";
	public RalrizoNotepad()
	{
		Text = "BeldaRex Notepad";
		Width = 800;
		Height = 600;

		MenuStrip menu = new MenuStrip();
		ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
		fileMenu.DropDownItems.Add("New", null, NewFile);
		fileMenu.DropDownItems.Add("Open", null, OpenFile);
		fileMenu.DropDownItems.Add("Save", null, SaveFile);
		fileMenu.DropDownItems.Add("Exit", null, (s, e) => Close());
		menu.Items.Add(fileMenu);

		textBox = new RichTextBox { Dock = DockStyle.Fill, Font = new System.Drawing.Font("Consolas", 12) };
		Controls.Add(textBox);
		// Added after the Fill-docked text box, so in reverse-order docking the menu is docked
		// first and keeps the top strip.
		Controls.Add(menu);
		MainMenuStrip = menu; 
	}

	private void NewFile(object sender, EventArgs e)
	{
		textBox.Clear();
		currentFile = "";
		Text = "BeldaRex Notepad - New File";
	}

	private void OpenFile(object sender, EventArgs e)
	{
		OpenFileDialog ofd = new OpenFileDialog { Filter = "Text Files|*.txt|All Files|*.*" };
		if (ofd.ShowDialog() == DialogResult.OK)
		{
			currentFile = ofd.FileName;
			textBox.Text = File.ReadAllText(currentFile);
			Text = "BeldaRex Notepad - " + Path.GetFileName(currentFile);
		}
	}

	private void SaveFile(object sender, EventArgs e)
	{
		// Cancelling the dialog leaves currentFile empty, so the check below skips writing.
		if (string.IsNullOrEmpty(currentFile))
		{
			SaveFileDialog sfd = new SaveFileDialog { Filter = "Text Files|*.txt|All Files|*.*" };
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				currentFile = sfd.FileName;
			}
		}

		if (!string.IsNullOrEmpty(currentFile))
		{
			File.WriteAllText(currentFile, textBox.Text);
			Text = "BeldaRex Notepad - " + Path.GetFileName(currentFile);
		}
	}
}
