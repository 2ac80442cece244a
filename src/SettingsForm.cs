/*
 * A dialog that edits the wallpaper path, taskbar color, theme and dark-mode flag held in the
 * application Settings. The constructor builds the controls and then loads the stored values into
 * them. Wallpaper and taskbar color are written to Settings as soon as they are chosen, and theme
 * and dark mode only on Save. Only Save persists any of them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BeldaRex;
using BeldaRex.Properties;

public class SettingsForm : BaseForm
{
	private Button wallpaperButton, saveButton, taskbarColorButton;
    private ComboBox themeComboBox;
	private CheckBox darkModeCheckBox;
	private PictureBox wallpaperPictureBox;
    private TextBox wallpaperPathTextBox;

    public SettingsForm()
	{
		InitializeComponent();
		LoadSettings();
		// A bitmap loaded from a file keeps that file open, so the preview is disposed when the
		// form closes.
		FormClosed += (s, e) => wallpaperPictureBox.Image?.Dispose();
	}

	private void InitializeComponent()
	{
		this.wallpaperButton = new Button();
		this.themeComboBox = new ComboBox();
		this.darkModeCheckBox = new CheckBox();
		this.saveButton = new Button();
		this.wallpaperPictureBox = new PictureBox();
		this.taskbarColorButton = new Button();
        this.wallpaperPathTextBox = new TextBox();

        ((System.ComponentModel.ISupportInitialize)(this.wallpaperPictureBox)).BeginInit();
		this.SuspendLayout();

		this.wallpaperButton.Location = new Point(20, 12);
		this.wallpaperButton.Name = "wallpaperButton";
		this.wallpaperButton.Size = new Size(112, 23);
		this.wallpaperButton.TabIndex = 0;
		this.wallpaperButton.Text = "Select Wallpaper";
		this.wallpaperButton.Click += new EventHandler(this.WallpaperButton_Click);

		this.themeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.themeComboBox.Items.AddRange(new object[] { "Light", "Dark" });
		this.themeComboBox.Location = new Point(20, 73);
		this.themeComboBox.Name = "themeComboBox";
		this.themeComboBox.Size = new Size(121, 21);
		this.themeComboBox.TabIndex = 1;

		this.darkModeCheckBox.Location = new Point(20, 100);
		this.darkModeCheckBox.Name = "darkModeCheckBox";
		this.darkModeCheckBox.Size = new Size(104, 24);
		this.darkModeCheckBox.TabIndex = 2;
		this.darkModeCheckBox.Text = "Enable Dark Mode";

		this.saveButton.Location = new Point(20, 180);
		this.saveButton.Name = "saveButton";
		this.saveButton.Size = new Size(104, 23);
		this.saveButton.TabIndex = 3;
		this.saveButton.Text = "Save Settings";
		this.saveButton.Click += new EventHandler(this.SaveButton_Click);

		this.wallpaperPictureBox.Location = new Point(150, 20);
		this.wallpaperPictureBox.Name = "wallpaperPictureBox";
		this.wallpaperPictureBox.Size = new Size(120, 120);
		this.wallpaperPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
		this.wallpaperPictureBox.TabIndex = 4;
		this.wallpaperPictureBox.TabStop = false;

		this.taskbarColorButton.Location = new Point(20, 140);
		this.taskbarColorButton.Name = "taskbarColorButton";
		this.taskbarColorButton.Size = new Size(124, 23);
		this.taskbarColorButton.TabIndex = 5;
		this.taskbarColorButton.Text = "Select Taskbar Color";
		this.taskbarColorButton.Click += new EventHandler(this.TaskbarColorButton_Click);

        this.wallpaperPathTextBox.Location = new Point(20, 41);
        this.wallpaperPathTextBox.Name = "wallpaperPathTextBox";
        this.wallpaperPathTextBox.Size = new Size(112, 20);
        this.wallpaperPathTextBox.TabIndex = 6;

        this.ClientSize = new Size(300, 250);
        this.Controls.Add(this.wallpaperPathTextBox);
        this.Controls.Add(this.wallpaperButton);
		this.Controls.Add(this.themeComboBox);
		this.Controls.Add(this.darkModeCheckBox);
		this.Controls.Add(this.saveButton);
		this.Controls.Add(this.wallpaperPictureBox);
		this.Controls.Add(this.taskbarColorButton);
		this.Name = "SettingsForm";
		this.Text = "BeldaRex Settings";

		((System.ComponentModel.ISupportInitialize)(this.wallpaperPictureBox)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private void WallpaperButton_Click(object sender, EventArgs e)
	{
		using (OpenFileDialog ofd = new OpenFileDialog())
		{
			ofd.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
			if (ofd.ShowDialog() == DialogResult.OK)
			{
                // A path typed into the text box takes priority over the chosen file for the
                // stored setting, but the preview always shows the chosen file.
                if (wallpaperPathTextBox.Text == "") Settings.Default.WallpaperPath = ofd.FileName;
                else Settings.Default.WallpaperPath = wallpaperPathTextBox.Text;
				// The previous preview bitmap is disposed before it is replaced.
				wallpaperPictureBox.Image?.Dispose();
				wallpaperPictureBox.Image = new Bitmap(ofd.FileName);
			}
		}
	}

	private void TaskbarColorButton_Click(object sender, EventArgs e)
	{
		using (ColorDialog colorDialog = new ColorDialog())
		{
			if (colorDialog.ShowDialog() == DialogResult.OK)
			{
				Settings.Default.TaskbarColor = colorDialog.Color;
			}
		}
	}

	private void SaveButton_Click(object sender, EventArgs e)
	{
		Settings.Default.Theme = themeComboBox.SelectedItem.ToString();
		Settings.Default.DarkModeEnabled = darkModeCheckBox.Checked;

		Settings.Default.Save();
		MessageBox.Show("Settings saved successfully!");
		this.Close();
	}

	private void LoadSettings()
	{
		themeComboBox.SelectedItem = Settings.Default.Theme;
		darkModeCheckBox.Checked = Settings.Default.DarkModeEnabled;

		if (!string.IsNullOrEmpty(Settings.Default.WallpaperPath))
		{
			// A missing wallpaper file leaves the preview empty instead of failing.
			if (File.Exists(Settings.Default.WallpaperPath))
			{
				wallpaperPictureBox.Image = new Bitmap(Settings.Default.WallpaperPath);
			}
		}
	}
}
