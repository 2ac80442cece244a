/*
 * Drives the BeldaRex windows through xUnit tests. Helpers read private fields and call protected
 * handlers by reflection, pump the message loop while waiting, and close modal dialogs from a
 * timer. Each test builds its forms and acts through buttons, menus or simulated mouse events. It
 * then checks text, canvas pixels, files or the active window. Parallel runs are off because the
 * tests share Application.OpenForms, the synchronization context, Console.Out and the stored
 * settings.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BeldaRex;
using Microsoft.CSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// Reads a private instance field by name. A wrong name makes GetField return null and the call
    /// throw, so renaming a form's field breaks every test that reads it.
    /// </summary>
    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>
    /// Pumps Windows messages every 10 ms until the condition holds or 10 seconds pass. It returns
    /// silently on timeout, so the following assertion is what reports the failure.
    /// </summary>
    static void WaitFor(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 10000)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Polls every 100 ms for the first modal form, hands it to the callback and closes it. The
    /// timer stops after one dialog, so each expected dialog needs its own call. Ticks only run
    /// while messages are pumped, for example by WaitFor or a modal ShowDialog loop.
    /// </summary>
    static void CloseNextDialog(Action<Form> seen)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog == null) return;
            timer.Stop();
            seen(dialog);
            dialog.Close();
        };
        timer.Start();
    }

    /// <summary>
    /// Gives each test its own empty folder under the temp path, named by a new GUID.
    /// </summary>
    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Calls a protected Control handler such as OnClick or OnMouseDown directly, passing a single
    /// left click at (x, y). The form's handler therefore runs synchronously without real input.
    /// </summary>
    static void Raise(Control control, string handler, int x, int y)
    {
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    /// <summary>
    /// Drops every posted callback instead of running it, so work posted while this context is
    /// current never executes.
    /// </summary>
    class HeldContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { }
    }

    [Fact]
    public void Start_ShowsTheAppsWithTaskManagerAsMainWindow()
    {
        string[] shown = null;
        // Fires inside Application.Run, records every open form's title, then closes the task
        // manager, which ends Run and lets Main return.
        var timer = new System.Windows.Forms.Timer { Interval = 500 };
        timer.Tick += (s, e) =>
        {
            timer.Stop();
            shown = Application.OpenForms.Cast<Form>().Select(f => f.Text).ToArray();
            Application.OpenForms.Cast<Form>().Single(f => f is BeldaRexTaskManager).Close();
        };
        // With AutoInstall off, creating forms does not replace HeldContext with a WinForms
        // context. It is restored in finally even if Main throws.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(new HeldContext());
        timer.Start();
        // An empty argument array takes the path that opens the windows rather than the installer.
        try { typeof(FileExplorer).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); }
        finally { WindowsFormsSynchronizationContext.AutoInstall = true; }

        // The expected order follows Main's Show calls, with the task manager last.
        Assert.Equal(new[] { "BeldaRex File Explorer", "BeldaRex Notepad", "BeldaRex Paint", "BeldaRex Settings", "BeldaRex Task Manager" }, shown);
        // Closes the other apps so later tests start with no leftover open forms.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
    }

    [Fact]
    public void Explorer_ListsSelectedFolder_GoesBack_AndShowsBlueScreenForGoneFolder()
    {
        string root = NewFolder();
        Directory.CreateDirectory(Path.Combine(root, "A"));
        Directory.CreateDirectory(Path.Combine(root, "B"));
        File.WriteAllText(Path.Combine(root, "A", "a.txt"), "a");
        File.WriteAllText(Path.Combine(root, "B", "b.txt"), "b");

        // The explorer is constructed under HeldContext, so anything it posts then is dropped. A
        // real WinForms context is installed afterwards, so work posted later runs while WaitFor
        // pumps messages.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(new HeldContext());
        using (var explorer = new FileExplorer())
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            WindowsFormsSynchronizationContext.AutoInstall = true;
            explorer.Show();
            var tree = Field<TreeView>(explorer, "folderTreeView");
            var files = Field<ListView>(explorer, "fileListView");
            var path = Field<TextBox>(explorer, "pathTextBox");
            // The tree is given nodes built here: the root node's text is the full folder path and
            // its children are plain folder names.
            TreeNode rootNode = tree.Nodes.Add(root);
            TreeNode a = rootNode.Nodes.Add("A"), b = rootNode.Nodes.Add("B");
            Func<string> listed = () => string.Join(",", files.Items.Cast<ListViewItem>().Select(i => i.Text));
            string blueScreen = null;
            // Records the dialog's first control text if it is a blue screen, or an empty string
            // otherwise, so the wait below ends either way.
            CloseNextDialog(f => blueScreen = f is BlueScreenOfDeath ? f.Controls[0].Text : "");

            tree.SelectedNode = a;
            WaitFor(() => listed() == "a.txt");
            Assert.Equal("a.txt", listed());
            Assert.Equal(Path.Combine(root, "A"), path.Text);

            // Selecting B and then pressing Back must return to A, with both the listing and the
            // path box showing A.
            tree.SelectedNode = b;
            WaitFor(() => listed() == "b.txt");
            Field<Button>(explorer, "backButton").PerformClick();
            WaitFor(() => listed() == "a.txt");
            Assert.Equal("a.txt", listed());
            Assert.Equal(Path.Combine(root, "A"), path.Text);

            File.WriteAllText(Path.Combine(root, "A", "c.txt"), "c");
            // Clicking the path box lists the current folder again, picking up c.txt written after
            // the first listing.
            Raise(path, "OnClick", 0, 0);
            WaitFor(() => listed().Split(',').Length == 2);
            Assert.Equal(new[] { "a.txt", "c.txt" }, listed().Split(',').OrderBy(n => n));

            // B is deleted while it is the next entry in the forward history. Forward then lists a
            // folder that no longer exists, and the explorer must show a blue screen with this
            // stop code and module.
            Directory.Delete(Path.Combine(root, "B"), true);
            Field<Button>(explorer, "forwardButton").PerformClick();
            WaitFor(() => blueScreen != null);
            Assert.Contains("SYSTEM_ACCESS_EXEPTION", blueScreen);
            Assert.Contains("filemgr.dmexe", blueScreen);
        }
    }

    [Fact]
    public void Notepad_SaveWritesOpenFileAndNamesIt_NewClears()
    {
        string file = Path.Combine(NewFolder(), "note.txt");
        using (var notepad = new RalrizoNotepad())
        {
            // Setting the private currentFile gives Save a target path without any file dialog.
            notepad.GetType().GetField("currentFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(notepad, file);
            var text = Field<RichTextBox>(notepad, "textBox");
            var fileMenu = (ToolStripMenuItem)notepad.MainMenuStrip.Items[0];
            text.Text = "hello";

            // File menu items are reached by position: index 2 saves and index 0 clears, so
            // reordering the menu breaks these lines.
            fileMenu.DropDownItems[2].PerformClick();
            Assert.Equal("hello", File.ReadAllText(file));
            Assert.Equal("BeldaRex Notepad - note.txt", notepad.Text);

            fileMenu.DropDownItems[0].PerformClick();
            Assert.Equal("", text.Text);
            Assert.Equal("BeldaRex Notepad - New File", notepad.Text);
        }
    }

    /// <summary>
    /// Simulates a press, one move and a release. With equal start and end points it acts as a
    /// single click, which the fill and eraser tests rely on.
    /// </summary>
    static void Drag(Form form, int x1, int y1, int x2, int y2)
    {
        Raise(form, "OnMouseDown", x1, y1);
        Raise(form, "OnMouseMove", x2, y2);
        Raise(form, "OnMouseUp", x2, y2);
    }

    /// <summary>
    /// Reads the private canvas bitmap directly, so checks do not depend on what is painted on
    /// screen.
    /// </summary>
    static int Pixel(RalrizoPaint paint, int x, int y)
    {
        return Field<Bitmap>(paint, "canvas").GetPixel(x, y).ToArgb();
    }

    static ToolStrip ToolBar(RalrizoPaint paint)
    {
        // MenuStrip derives from ToolStrip, so it is excluded to find the tool bar.
        return paint.Controls.OfType<ToolStrip>().First(t => !(t is MenuStrip));
    }

    static void ChooseTool(RalrizoPaint paint, string name)
    {
        // Matches on the end of the item text, so the item text may carry a prefix before the tool
        // name.
        ToolBar(paint).Items.Cast<ToolStripItem>().First(i => i.Text.EndsWith(name)).PerformClick();
    }

    /// <summary>
    /// Colours are compared as ARGB integers because Color equality also compares names, so
    /// Color.Black would not equal a black pixel read from a bitmap.
    /// </summary>
    static readonly int White = Color.White.ToArgb(), Black = Color.Black.ToArgb();

    [Fact]
    public void Paint_LineIsDrawn_UndoneAndRedone()
    {
        using (var paint = new RalrizoPaint())
        {
            // Edit menu index 0 undoes and index 1 redoes, as the pixel checks below confirm.
            var editMenu = (ToolStripMenuItem)paint.MainMenuStrip.Items[1];
            ChooseTool(paint, "Line");
            // A horizontal line from (100,300) to (300,300) in the default black passes through
            // its midpoint (200,300).
            Drag(paint, 100, 300, 300, 300);
            Assert.Equal(Black, Pixel(paint, 200, 300));

            editMenu.DropDownItems[0].PerformClick();
            Assert.Equal(White, Pixel(paint, 200, 300));
            editMenu.DropDownItems[1].PerformClick();
            Assert.Equal(Black, Pixel(paint, 200, 300));

            // The freehand stroke is undone on its own while the earlier line stays, so one undo
            // removes only the last stroke.
            ChooseTool(paint, "Freehand");
            Drag(paint, 100, 400, 300, 400);
            Assert.Equal(Black, Pixel(paint, 200, 400));
            editMenu.DropDownItems[0].PerformClick();
            Assert.Equal(White, Pixel(paint, 200, 400));
            Assert.Equal(Black, Pixel(paint, 200, 300));
        }
    }

    [Fact]
    public void Paint_FillColoursInsideOfClosedRectangleOnly()
    {
        using (var paint = new RalrizoPaint())
        {
            ChooseTool(paint, "Rectangle");
            // The outline spans (100,200) to (200,300). Fill from (150,250) must colour the
            // inside, while (250,250) to the right and (150,350) below stay white.
            Drag(paint, 100, 200, 200, 300);
            ChooseTool(paint, "Fill");
            Drag(paint, 150, 250, 150, 250);

            Assert.Equal(Black, Pixel(paint, 150, 250));
            // (198,298) sits just inside the bottom-right corner, so the fill must reach the
            // outline's edges.
            Assert.Equal(Black, Pixel(paint, 198, 298));
            Assert.Equal(White, Pixel(paint, 250, 250));
            Assert.Equal(White, Pixel(paint, 150, 350));
            // A fill click at x 950 must complete without an exception. Nothing else is checked.
            Drag(paint, 950, 250, 950, 250);
        }
    }

    [Fact]
    public void Paint_LargerEraserClearsWiderSpot()
    {
        using (var paint = new RalrizoPaint())
        {
            // Filling from (10,300) on the blank canvas turns the surrounding white area black,
            // which the eraser then clears.
            ChooseTool(paint, "Fill");
            Drag(paint, 10, 300, 10, 300);
            ChooseTool(paint, "Eraser");
            // At the default size, the eraser clears (200,300) but not (212,300), 12 pixels to the
            // right.
            Drag(paint, 200, 300, 200, 300);
            Assert.Equal(White, Pixel(paint, 200, 300));
            Assert.Equal(Black, Pixel(paint, 212, 300));

            // Choosing size 40 widens the eraser, so the same 12-pixel offset, (412,300) from a
            // click at (400,300), is now cleared.
            ToolBar(paint).Items.OfType<ToolStripComboBox>().Single().SelectedItem = 40;
            Drag(paint, 400, 300, 400, 300);
            Assert.Equal(White, Pixel(paint, 412, 300));
        }
    }

    [Fact]
    public void Settings_SaveStoresThemeAndDarkMode_NewFormShowsThem()
    {
        string theme;
        bool darkMode;
        using (var settings = new SettingsForm())
        {
            settings.Show();
            var themeBox = Field<ComboBox>(settings, "themeComboBox");
            var darkModeBox = Field<CheckBox>(settings, "darkModeCheckBox");
            // Picks the opposite of the currently stored values, so the test proves that Save
            // changed them whatever earlier runs left behind.
            theme = (string)themeBox.SelectedItem == "Dark" ? "Light" : "Dark";
            darkMode = !darkModeBox.Checked;
            themeBox.SelectedItem = theme;
            darkModeBox.Checked = darkMode;

            // Save is expected to show one modal dialog, which this closes. The assertion after it
            // requires Save to dispose the form.
            CloseNextDialog(f => { });
            Field<Button>(settings, "saveButton").PerformClick();
            Assert.True(settings.IsDisposed);
        }
        // A fresh form showing the new values proves they were persisted, not just held by the old
        // instance.
        using (var settings = new SettingsForm())
        {
            Assert.Equal(theme, Field<ComboBox>(settings, "themeComboBox").SelectedItem);
            Assert.Equal(darkMode, Field<CheckBox>(settings, "darkModeCheckBox").Checked);
        }
    }

    [Fact]
    public void TaskManager_ListsOpenWindow_CloseFormClosesSelectedOfSameTitle()
    {
        // Two windows share one unique title, so rows are matched by window handle in the second
        // column rather than by title.
        using (var first = new Form { Text = "Window " + Guid.NewGuid() })
        using (var window = new Form { Text = first.Text })
        using (var taskManager = new BeldaRexTaskManager())
        {
            first.Show();
            window.Show();
            taskManager.Show();
            Field<Button>(taskManager, "refreshButton").PerformClick();
            var list = Field<ListView>(taskManager, "formListView");
            ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == window.Handle.ToString());
            Assert.Equal(window.Text, item.Text);

            item.Selected = true;
            // Only the selected window closes. Exactly one row with that title must remain, for
            // the first window, so the list is updated after closing.
            Field<Button>(taskManager, "closeFormButton").PerformClick();
            Assert.True(window.IsDisposed);
            Assert.False(first.IsDisposed);
            Assert.Single(list.Items.Cast<ListViewItem>(), i => i.Text == window.Text);
        }
    }

    [Fact]
    public void CtrlTab_ActivatesNextOpenWindow_CtrlShiftTabThePrevious()
    {
        using (var notepad = new RalrizoNotepad())
        using (var paint = new RalrizoPaint())
        {
            notepad.Show();
            paint.Show();
            // ProcessCmdKey is protected on the shared base form, so it is invoked by reflection
            // with an empty Message and the key combination.
            MethodInfo processCmdKey = typeof(BaseForm).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
            // Exactly these two forms must be open, in this order, since switching moves between
            // the open forms.
            Assert.Equal(new Form[] { notepad, paint }, Application.OpenForms.Cast<Form>());
            notepad.Activate();
            WaitFor(() => Form.ActiveForm == notepad);

            processCmdKey.Invoke(notepad, new object[] { new Message(), Keys.Control | Keys.Tab });
            WaitFor(() => Form.ActiveForm == paint);
            Assert.Same(paint, Form.ActiveForm);

            processCmdKey.Invoke(paint, new object[] { new Message(), Keys.Control | Keys.Shift | Keys.Tab });
            WaitFor(() => Form.ActiveForm == notepad);
            Assert.Same(notepad, Form.ActiveForm);
        }
    }

    [Fact]
    public void Installer_DownloadsBothFilesStartsAppAndReportsSuccess()
    {
        string source = NewFolder();
        string image = Path.Combine(source, "app.png"), app = Path.Combine(source, "app.exe");
        // A 4 by 4 PNG and an executable with an empty Main serve as the two files to download.
        using (var bitmap = new Bitmap(4, 4)) bitmap.Save(image, ImageFormat.Png);
        var compiler = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = app }, "class App { static void Main() { } }");
        Assert.Empty(compiler.Errors);
        string dsinstall = Path.Combine(source, "app.dsinstall");
        // The .dsinstall file is JSON naming the image and the app as file URIs.
        File.WriteAllText(dsinstall, "{\"AppImage\": \"" + new Uri(image) + "\", \"AppFile\": \"" + new Uri(app) + "\"}");
        if (!Directory.Exists("C:")) Process.Start("ln", "-s / C:").WaitForExit();
        if (Directory.Exists("C://BeldaRex/Apps/AppName")) Directory.Delete("C://BeldaRex/Apps/AppName", true);

        // Console output is captured to check the success message and restored even if Main
        // throws.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { typeof(FileExplorer).Assembly.EntryPoint.Invoke(null, new object[] { new[] { dsinstall } }); }
        finally { Console.SetOut(console); }

        // The installer must store both files under the AppName folder as appimage.png and
        // appname.exe, byte for byte equal to the sources.
        Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes("C://BeldaRex/Apps/AppName/appimage.png"));
        Assert.Equal(File.ReadAllBytes(app), File.ReadAllBytes("C://BeldaRex/Apps/AppName/appname.exe"));
        Assert.Contains("App installed successfully!", output.ToString());
    }
}
