/*
 * Lists the application's open forms with their window handles and closes the selected one. The
 * list is rebuilt from Application.OpenForms at construction, on Refresh and after each close. The
 * handle text stored in the second column is the key used to find the form again.
 */
using System;
using System.Linq;
using System.Windows.Forms;

public class BeldaRexTaskManager : Form
{
	private ListView formListView;
	private Button refreshButton;
	private Button closeFormButton;

	public BeldaRexTaskManager()
	{
		Text = "BeldaRex Task Manager";
		Width = 500;
		Height = 350;

		InitializeControls();
		LoadBeldaRexForms();
	}

	private void InitializeControls()
	{
		formListView = new ListView
		{
			Dock = DockStyle.Top,
			View = View.Details,
			FullRowSelect = true,
			Height = 250
		};
		formListView.Columns.Add("Form Name", 250);
		formListView.Columns.Add("Handle", 100);

		refreshButton = new Button { Text = "Refresh", Dock = DockStyle.Left, Width = 100 };
		refreshButton.Click += (s, e) => LoadBeldaRexForms();

		closeFormButton = new Button { Text = "Close Form", Dock = DockStyle.Right, Width = 100 };
		closeFormButton.Click += CloseForm;

		Controls.Add(formListView);
		Controls.Add(refreshButton);
		Controls.Add(closeFormButton);
	}

	private void LoadBeldaRexForms()
	{
		formListView.Items.Clear();

		foreach (Form form in Application.OpenForms)
		{
			ListViewItem item = new ListViewItem(form.Text);
			// Reading Handle creates the window handle if the form does not have one yet.
			item.SubItems.Add(form.Handle.ToString());
			formListView.Items.Add(item);
		}
	}

	private void CloseForm(object sender, EventArgs e)
	{
		if (formListView.SelectedItems.Count > 0)
		{
			string formHandle = formListView.SelectedItems[0].SubItems[1].Text;
			// Compares handle strings; if that form has closed since the list was built, nothing
			// matches and the click does nothing.
			Form targetForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Handle.ToString() == formHandle);

			if (targetForm != null)
			{
				targetForm.Close();
				LoadBeldaRexForms();
			}
		}
	}
}
