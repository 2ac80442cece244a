/*
 * Browses the file system in two panes: a folder tree seeded with the logical drives and filled
 * with subfolders, and a list showing the files of the chosen folder. Tree selection, Back,
 * Forward and clicking the path box all end in LoadFilesAsync with a folder path.
 * currentDirectory, backStack and forwardStack hold the navigation history, and after a tree
 * selection or forward move the top of backStack is the folder shown. Double-clicking a file
 * passes its full path to Process.Start.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BeldaRex;
using System.Threading.Tasks;
using System.Collections.Generic;

public class FileExplorer : BaseForm
{
	private TreeView folderTreeView;
	private ListView fileListView;
	private TextBox pathTextBox;
	private Button backButton, forwardButton;
	private string currentDirectory;
	/// <summary>
	/// Each tree selection or forward move pushes the shown folder; Back pops the top and shows the
	/// one beneath it, and it never pops the last entry.
	/// </summary>
	private Stack<string> backStack;
	/// <summary>
	/// Holds folders left by Back; a new tree selection clears it.
	/// </summary>
	private Stack<string> forwardStack;

	public FileExplorer()
	{
		Text = "BeldaRex File Explorer";
		Width = 800;
		Height = 600;

		backStack = new Stack<string>();
		forwardStack = new Stack<string>();

		InitializeControls();
	}

	/// <summary>
	/// async void, so callers do not wait: the list is cleared at once and filled once
	/// Directory.GetFiles finishes on a worker thread. The code after await resumes on the UI
	/// thread, which lets Items.Add run here. Any exception, such as denied access, shows the error
	/// dialog modally.
	/// </summary>
	private async void LoadFilesAsync(string directoryPath)
	{
		fileListView.Items.Clear();
		try
		{
			string[] files = await Task.Run(() => Directory.GetFiles(directoryPath));
			foreach (string file in files)
			{
				var item = new ListViewItem(Path.GetFileName(file));
				fileListView.Items.Add(item);
			}
		}
		catch (Exception)
		{
			BlueScreenOfDeath blueScreen = new BlueScreenOfDeath("SYSTEM_ACCESS_EXEPTION", "filemgr.dmexe");
			blueScreen.ShowDialog();
		}
	}

	/// <summary>
	/// Fills the tree recursively: each level lists directories off the UI thread, adds a node for
	/// each one, then starts the same method for that directory without waiting, so whole drives
	/// are walked in the background. Folders that deny access are skipped silently, and any other
	/// failure shows the error screen without blocking.
	/// </summary>
	private async void LoadSubdirectoriesAsync(string path, TreeNode parentNode)
	{
		try
		{
			string[] directories = await Task.Run(() => Directory.GetDirectories(path));
			foreach (string directory in directories)
			{
				try
				{
					TreeNode directoryNode = new TreeNode(Path.GetFileName(directory));
					parentNode.Nodes.Add(directoryNode);
					LoadSubdirectoriesAsync(directory, directoryNode);
				}
				catch (UnauthorizedAccessException)
				{
					MessageBox.Show("Test");
				}
			}
		}
		catch (UnauthorizedAccessException)
		{

		}
		catch (Exception)
		{
			BlueScreenOfDeath blueScreen = new BlueScreenOfDeath();
			blueScreen.Show();
		}
	}

	private void InitializeControls()
	{
		pathTextBox = new TextBox { Dock = DockStyle.Top, ReadOnly = true, Height = 30 };
		pathTextBox.Click += PathTextBox_Click;
		Controls.Add(pathTextBox);

		backButton = new Button { Text = "Back", Dock = DockStyle.Left, Width = 100 };
		backButton.Click += BackButton_Click;
		forwardButton = new Button { Text = "Forward", Dock = DockStyle.Left, Width = 100 };
		forwardButton.Click += ForwardButton_Click;

		Panel navigationPanel = new Panel { Dock = DockStyle.Top, Height = 40 };
		navigationPanel.Controls.Add(backButton);
		navigationPanel.Controls.Add(forwardButton);
		Controls.Add(navigationPanel);

		folderTreeView = new TreeView { Dock = DockStyle.Left, Width = 250 };
		folderTreeView.BeforeExpand += FolderTreeView_BeforeExpand;
		folderTreeView.AfterSelect += FolderTreeView_AfterSelect;
		folderTreeView.NodeMouseDoubleClick += FolderTreeView_NodeMouseDoubleClick;
		folderTreeView.ShowPlusMinus = true;
		folderTreeView.Enabled = true;
		folderTreeView.AllowDrop = true;
		folderTreeView.FullRowSelect = false;
		// Makes FullPath join node texts with the platform separator, so a node's path can be
		// passed directly to the Directory calls in the handlers below.
		folderTreeView.PathSeparator = Path.DirectorySeparatorChar.ToString();
		Controls.Add(folderTreeView);

		fileListView = new ListView { Dock = DockStyle.Fill, View = View.Details };
		fileListView.Columns.Add("File Name", -2, HorizontalAlignment.Left);
		fileListView.DoubleClick += FileListView_DoubleClick;
		Controls.Add(fileListView);
		// Docking runs in reverse z-order, so bringing the Fill-docked list to the front docks it
		// last and it takes only the space the Top and Left controls leave.
		fileListView.BringToFront();

		LoadRootDirectory();
	}

	private void FolderTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
	{
		string folderPath = e.Node.FullPath;

		if (Directory.Exists(folderPath))
		{
			// Loads children only for a node that has none yet, so expanding it again adds no
			// duplicates; a folder without subfolders is listed again on each expand.
			if (e.Node.Nodes.Count == 0)
			{
				try
				{
					string[] subdirectories = Directory.GetDirectories(folderPath);

					foreach (string subdirectory in subdirectories)
					{
						TreeNode subNode = new TreeNode(Path.GetFileName(subdirectory));
						e.Node.Nodes.Add(subNode);
					}
				}
				catch (UnauthorizedAccessException) { }
			}
		}
	}

	private void FolderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
	{
		string selectedDirectory = e.Node.FullPath;
		currentDirectory = selectedDirectory;
		pathTextBox.Text = currentDirectory;

		// Starts loading without waiting and then records the folder in history. Choosing a new
		// folder discards the forward history.
		LoadFilesAsync(selectedDirectory);

		backStack.Push(currentDirectory);
		forwardStack.Clear();
	}

	private void FolderTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
	{
		if (e.Node.IsExpanded)
		{
			e.Node.Collapse();
		}
		else
		{
			e.Node.Expand();
		}
	}

	private void LoadRootDirectory()
	{
		string[] roots = Directory.GetLogicalDrives();

		foreach (string root in roots)
		{
			TreeNode rootNode = new TreeNode(root);
			folderTreeView.Nodes.Add(rootNode);

			LoadSubdirectoriesAsync(root, rootNode);
			folderTreeView.Invalidate();
		}
	}

	private void BackButton_Click(object sender, EventArgs e)
	{
		// Needs at least two entries because the top is the folder being shown. After selecting A
		// and then B, backStack is [B, A]; Back moves B to forwardStack and shows A.
		if (backStack.Count > 1)
		{
			forwardStack.Push(currentDirectory);
			backStack.Pop();
			currentDirectory = backStack.Peek();

			pathTextBox.Text = currentDirectory;
			LoadFilesAsync(currentDirectory);
		}
	}

	private void ForwardButton_Click(object sender, EventArgs e)
	{
		if (forwardStack.Count > 0)
		{
			currentDirectory = forwardStack.Pop();

			pathTextBox.Text = currentDirectory;
			LoadFilesAsync(currentDirectory);
			// The restored folder becomes the top of backStack again, so a later Back returns to
			// the folder beneath it.
			backStack.Push(currentDirectory);
		}
	}

	private void PathTextBox_Click(object sender, EventArgs e)
	{
		// Rebuilds the path from its parts and appends a separator to each, so the parts "C:" and
		// "Docs" give "C:\Docs\". Unlike tree selection, this changes no history.
		string[] folders = pathTextBox.Text.Split(Path.DirectorySeparatorChar);
		string newPath = "";

		foreach (string folder in folders)
		{
			newPath = Path.Combine(newPath, folder + Path.DirectorySeparatorChar);
		}

		if (Directory.Exists(newPath))
		{
			currentDirectory = newPath;
			LoadFilesAsync(currentDirectory);
		}
	}

	private void FileListView_DoubleClick(object sender, EventArgs e)
	{
		if (fileListView.SelectedItems.Count > 0)
		{
			string selectedFile = Path.Combine(currentDirectory, fileListView.SelectedItems[0].Text);

			// Guards against a listed file that no longer exists.
			if (File.Exists(selectedFile))
			{
				MessageBox.Show($"Opening file: {selectedFile}");
				System.Diagnostics.Process.Start(selectedFile);
			}
		}
	}
}
