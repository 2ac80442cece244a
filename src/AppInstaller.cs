/*
 * Reads a JSON install descriptor, deserializes it into AppInstallInfo, then downloads the image
 * and executable it names into one fixed folder and starts the downloaded executable. The steps
 * run in order: the folder must exist before either download, and the launch follows both
 * downloads.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

public class AppInstaller
{
    public static void InstallApp(string dsinstallPath)
    {
        string json = File.ReadAllText(dsinstallPath);

        AppInstallInfo appInstallInfo = JsonConvert.DeserializeObject<AppInstallInfo>(json);

        // CreateDirectory also creates missing parent folders and does nothing if the folder
        // already exists, so a second install reuses it.
        Directory.CreateDirectory("C://BeldaRex/Apps/AppName");
        DownloadFile(appInstallInfo.AppImage, "C://BeldaRex/Apps/AppName/appimage.png");
        DownloadFile(appInstallInfo.AppFile, "C://BeldaRex/Apps/AppName/appname.exe");

        LaunchApp("C://BeldaRex/Apps/AppName/appname.exe");

        Console.WriteLine("App installed successfully!");
    }

    private static void DownloadFile(string fileUrl, string destinationPath)
    {
        using (var client = new System.Net.WebClient())
        {
            client.DownloadFile(fileUrl, destinationPath);
        }
    }

    private static void LaunchApp(string appPath)
    {
        Process.Start(appPath);
    }
}

public class AppInstallInfo
{
    public string AppImage { get; set; }
    public string AppFile { get; set; }
}
