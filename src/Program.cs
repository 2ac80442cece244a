/*
 * With any argument, Main passes the first one to the installer and exits. Otherwise it opens the
 * desktop apps, and closing the task manager ends the message loop.
 */
using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            AppInstaller.InstallApp(args[0]);
            return;
        }

        Application.EnableVisualStyles();
        new FileExplorer().Show();
        new RalrizoNotepad().Show();
        new RalrizoPaint().Show();
        new SettingsForm().Show();
        Application.Run(new BeldaRexTaskManager());
    }
}
