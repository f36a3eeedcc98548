/*
 * Backs the login page: it signs the user in, replaces a desktop launcher with a shortcut, checks
 * FTP copies of the executables for updates, and carries saved credentials over from an older
 * per-user settings folder. Login sets IsEnabledElements false while the API call runs and true
 * afterwards. The setter of that flag raises change notifications for the spinner and fixed-icon
 * visibility strings, because both are computed from it. CheckAndDeleteOldPassFiles saves the
 * current settings before it looks at any folders, so the newest folder is the current one.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using ClosedXML;
using GarleNiaInvoiceAPI;
using IxvaTra.Entities;
using IWshRuntimeLibrary;
using FluentFTP;
using HYInvoiceBusiness.Common;
using IxvaTra.Properties;
using IxvaTra.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;
using CommonMethods = HYInvoiceBusiness.Common.CommonMethods;
using System.Configuration;
using File = System.IO.File;
using FileMode = System.IO.FileMode;
using Constants = IxvaTra.Entities.Constants;

#endregion

namespace IxvaTra.ViewModels;

public class LoginPageViewModel : BaseViewModel
{
    

    #region Constructors

    public LoginPageViewModel()
    {
        apiService = new InvoiceAPIService();
    }

    #endregion

    #region Methods

    /// <summary>
    /// The finally block turns the controls back on whether the API call returns or throws, so a
    /// failed login never leaves the page disabled.
    /// </summary>
    public async Task<List<InvoiceDownloaderUser>> Login(string username, string password)
    {
        userList = new List<InvoiceDownloaderUser>();
        IsEnabledElements = false;
        try
        {
            return await apiService.LoginAsync(username, password);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            IsEnabledElements = true;
        }
    }

    public void CreateShortcut()
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // Only the first file whose product name is "HYLauncher" is handled, because the loop
        // breaks after that match. If the shortcut already exists, the matching file is still
        // deleted and the method returns without writing a new shortcut.
        foreach (var file in Directory.GetFiles(desktop))
        {
            // Shortcuts are skipped here, so only non-shortcut files have their version info read.
            if (Path.GetExtension(file) == ".lnk")
                continue;
            var vi = FileVersionInfo.GetVersionInfo(file);
            if (vi.ProductName == "HYLauncher")
            {
                File.Delete(file);
                var path = Path.Combine(desktop, "JalroMex Fatura İndirici.lnk");
                if (System.IO.File.Exists(path))
                    return;
                WshShell shell = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(path);
                shortcut.TargetPath = AppConfig.AppExe;
                shortcut.WorkingDirectory = AppConfig.LocalPath;
                shortcut.Description = "JalroMex Fatura İndirici";
                shortcut.Save();
                break;
            }
        }
    }

    public async Task<bool> CheckUpdate()
    {
        bool needUpdate = false;
        using (var client = new AsyncFtpClient(AppConfig.FTPHost))
        {
            client.Credentials = AppConfig.FTPCredits;
            await client.AutoConnect();

            FtpListItem mainFileOnFTP =
                await client.GetObjectInfo($"{AppConfig.FTPFolderName}/{Path.GetFileName(AppConfig.AppExe)}");
            FtpListItem updaterFileOnFTP =
                await client.GetObjectInfo($"{AppConfig.FTPFolderName}/{Path.GetFileName(AppConfig.UpdaterExe)}");

            FileInfo mainFileInfo = new FileInfo(AppConfig.AppExe);
            FileInfo updaterFileInfo = new FileInfo(AppConfig.UpdaterExe);

            // The updater counts as stale when it is missing, its size differs from the FTP size,
            // or its timestamps differ by a whole second or more. The cast truncates the
            // difference, so a local time of 10:00:00.4 against an FTP time of 10:00:00 gives 0
            // and counts as equal.
            if (!(File.Exists(AppConfig.UpdaterExe) && updaterFileInfo.Length == updaterFileOnFTP.Size) ||
                (int)(updaterFileInfo.LastWriteTimeUtc - updaterFileOnFTP.Modified).TotalSeconds !=
                0)
            {
                needUpdate = true;
                await client.DownloadFile(AppConfig.UpdaterExe,
                    $"{AppConfig.FTPFolderName}/{Path.GetFileName(AppConfig.UpdaterExe)}",
                    FtpLocalExists.Overwrite);
                // Copying the FTP modified time onto the downloaded file makes the next timestamp
                // comparison match, so the same updater is not downloaded again.
                File.SetLastWriteTimeUtc(AppConfig.UpdaterExe, updaterFileOnFTP.Modified.ToUniversalTime());
            }

            // The main executable uses the same test but is never downloaded here. A mismatch only
            // makes the method return true.
            if (!(File.Exists(AppConfig.AppExe) && mainFileInfo.Length == mainFileOnFTP.Size) ||
                (int)(mainFileInfo.LastWriteTimeUtc - mainFileOnFTP.Modified).TotalSeconds !=
                0)
            {
                needUpdate = true;
            }

            await client.Disconnect();
            return needUpdate;
        }
    }


    public (string Username, string Password) CheckAndDeleteOldPassFiles()
    {
    	// Init is saved first so that the current settings folder gets the newest write time.
    	// Later in this method that folder is taken off the top of the sorted list and kept.
    	IxvaTra.Properties.LoginSettings.Default.Init = true;
        Properties.LoginSettings.Default.Save();
        // Three GetDirectoryName calls climb from the per-user config file to the folder whose
        // subfolders are listed here. Each subfolder is treated as one generation of stored
        // settings.
        string[] directories = Directory.GetDirectories(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(
            System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath))));
        List<DirectoryInfo> directoryInfos = directories.Select(x => new DirectoryInfo(x)).ToList();
        if (directoryInfos.Count > 1)
        {
            directoryInfos = directoryInfos.OrderByDescending(x => x.LastWriteTimeUtc).ToList();
            // After sorting by write time, newest first, the newest folder is dropped from the
            // list. The second newest is read for credentials, and every folder left in the list
            // is later deleted.
            directoryInfos.RemoveAt(0);
            var olderDirectory = directoryInfos.First();
            // The first file found anywhere under that older folder is loaded as the settings XML.
            var settingsFile = Directory
                .GetFiles(olderDirectory.FullName, "*", SearchOption.AllDirectories).FirstOrDefault();
            var xmlSettingFile = new XmlDocument();
            xmlSettingFile.LoadXml(File.ReadAllText(settingsFile));
            var usernameNode = xmlSettingFile.SelectSingleNode(
                "//userSettings/IxvaTra.Properties.LoginSettings/setting[@name='Username']");
            var passwordNode = xmlSettingFile.SelectSingleNode(
                "//userSettings/IxvaTra.Properties.LoginSettings/setting[@name='Password']");
            var initNode = xmlSettingFile.SelectSingleNode(
                "//userSettings/IxvaTra.Properties.LoginSettings/setting[@name='Init']");
            var username = "";
            var password = "";
            // New values are stored through GetNot and read back through GetFromNot. The presence
            // of an Init setting therefore marks a file whose credentials need GetFromNot, while
            // files without it have their values used as written.
            if (initNode != null)
            {
                username = CommonMethods.GetFromNot(usernameNode?.InnerText ?? "");
                password = CommonMethods.GetFromNot(passwordNode?.InnerText ?? "");
            }
            else
            {
                username = usernameNode?.InnerText ?? "";
                password = passwordNode?.InnerText ?? "";
            }

            try
            {
                // A failure while deleting any old folder is swallowed, so the migration still
                // stores and returns the credentials.
                directoryInfos.ForEach(x => x.Delete(true));
            }
            catch (Exception)
            {
            }

            Properties.LoginSettings.Default.Username = CommonMethods.GetNot(username);
            Properties.LoginSettings.Default.Password = CommonMethods.GetNot(password);
            Properties.LoginSettings.Default.Save();
            return (username, password);
        }

        // With one settings folder or none there is nothing to migrate, so the stored current
        // values are returned after GetFromNot.
        return (username: CommonMethods.GetFromNot(Properties.LoginSettings.Default.Username ?? ""),
            password: CommonMethods.GetFromNot(Properties.LoginSettings.Default.Password ?? ""));
    }
    #endregion

    #region Variables

    
    /// <summary>
    /// Returns the strings "Hidden" and "Visible". The spinner shows only while the controls are
    /// disabled, and the fixed icon shows only while they are enabled.
    /// </summary>
    private string spinnerIconVisiblity
    {
        get => isEnabledElements ? "Hidden" : "Visible";
    }
    private string fixedIconVisibility
    {
        get => isEnabledElements ? "Visible" : "Hidden";
    }
    InvoiceAPIService apiService;
    List<InvoiceDownloaderUser> userList;
    private bool isChecked = false;
    private bool isEnabledElements = true;

    #endregion
    #region Properties

    public bool IsChecked
    {
        get
        {
            return isChecked;
        }
        set
        {
            isChecked = value;
            OnPropertyChanged("IsChecked");   
        }
    }
    public string SpinnerIconVisiblity
    {
        get => spinnerIconVisiblity;
    }
    public string FixedIconVisiblity
    {
        get => fixedIconVisibility;
    }
    public bool IsEnabledElements
    {
        get
        {
            return isEnabledElements;
        }
        set
        {
            isEnabledElements = value;
            OnPropertyChanged("IsEnabledElements");
            OnPropertyChanged("SpinnerIconVisiblity");
            OnPropertyChanged("FixedIconVisiblity");
		}
    }
    #endregion
}
