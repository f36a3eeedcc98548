using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using HYInvoiceBusiness.Common;
using IxvaTra.Entities;
using IxvaTra.ViewModels;
using Xunit;

namespace IxvaTra.Tests;

public class LoginTests
{
    [Fact]
    public void StartLoadsTheEmbeddedFtpLibraryAndRemovesOldWorkFolders()
    {
        // Loads FluentFTP from a resource embedded in the program. Get then finds that assembly by
        // the full name of the FluentFTP assembly the test itself references.
        EmbeddedAssembly.Load("IxvaTra.Sources.FluentFTP.dll", "FluentFTP.dll");
        Assert.NotNull(EmbeddedAssembly.Get(typeof(FluentFTP.AsyncFtpClient).Assembly.FullName));

        // The work folder still holds a file when DeleteOldDirectories runs, so the test expects
        // non-empty folders to be deleted too.
        var old = AppConfig.CreateWorkDirectory();
        File.WriteAllText(Path.Combine(old, "a.xml"), "<a/>");
        AppConfig.DeleteOldDirectories();
        Assert.False(Directory.Exists(old));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RememberedLoginIsTakenFromAnOlderSettingsFolder(bool encoded)
    {
        // The per-user settings file sits at company/app_Url_hash/version/user.config. Three
        // GetDirectoryName calls climb to the company folder, so the older settings folder is made
        // beside the current one.
        var current = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
        var older = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(current))), "IxvaTra_Url_older");
        Directory.CreateDirectory(Path.Combine(older, "1.0.0.0"));
        // Builds one setting element in the user.config form that ConfigurationManager reads back
        // for the LoginSettings section.
        string Setting(string name, string value) =>
            $"<setting name=\"{name}\" serializeAs=\"String\"><value>{value}</value></setting>";
        // The encoded case stores the GetNot forms with Init set to True. The plain case stores
        // the text as it is, with no Init. Both must give back the same login.
        File.WriteAllText(Path.Combine(older, "1.0.0.0", "user.config"),
            "<configuration><userSettings><IxvaTra.Properties.LoginSettings>" +
            Setting("Username", encoded ? CommonMethods.GetNot("muhasebe") : "muhasebe") +
            Setting("Password", encoded ? CommonMethods.GetNot("Gizli.1") : "Gizli.1") +
            (encoded ? Setting("Init", "True") : "") +
            "</IxvaTra.Properties.LoginSettings></userSettings></configuration>");
        // A last write time in 2020 makes this folder the older one by date.
        Directory.SetLastWriteTimeUtc(older, new DateTime(2020, 1, 1));

        var viewModel = new LoginPageViewModel();
        Assert.Equal(("muhasebe", "Gizli.1"), viewModel.CheckAndDeleteOldPassFiles());
        // The older folder is deleted once its login has been taken.
        Assert.False(Directory.Exists(older));
        // Re-saved encoded in the current settings, so the next start finds them there.
        Assert.Equal(("muhasebe", "Gizli.1"), viewModel.CheckAndDeleteOldPassFiles());
    }

    [Fact]
    public void ShortcutReplacesTheOldLauncherOnTheDesktop()
    {
        var desktop = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Desktop")).FullName;
        // Saves a real, empty .NET assembly with AssemblyProduct set to HYLauncher as
        // HYLauncher.exe, so the file carries assembly details, unlike a plain text file.
        var launcher = new PersistedAssemblyBuilder(new AssemblyName("HYLauncher"), typeof(object).Assembly);
        launcher.SetCustomAttribute(new CustomAttributeBuilder(
            typeof(AssemblyProductAttribute).GetConstructor([typeof(string)]), ["HYLauncher"]));
        launcher.DefineDynamicModule("HYLauncher");
        launcher.Save(Path.Combine(desktop, "HYLauncher.exe"));
        File.WriteAllText(Path.Combine(desktop, "not.txt"), "kalır");

        new LoginPageViewModel().CreateShortcut();

        Assert.False(File.Exists(Path.Combine(desktop, "HYLauncher.exe")));
        // not.txt surviving shows that only the launcher is removed, not every file on the
        // desktop.
        Assert.True(File.Exists(Path.Combine(desktop, "not.txt")));
        var link = File.ReadAllBytes(Path.Combine(desktop, "JalroMex Fatura İndirici.lnk"));
        // A shell link starts with its header size, 0x4C.
        Assert.Equal(0x4C, BitConverter.ToInt32(link));
        // The target, the description and the working directory must appear as UTF-16 text in the
        // file. IndexOf > 0 requires each one to be found past the start of the file.
        foreach (var text in new[] { AppConfig.AppExe, "JalroMex Fatura İndirici", AppConfig.LocalPath })
            Assert.True(link.AsSpan().IndexOf(Encoding.Unicode.GetBytes(text)) > 0, text);
    }

    [Fact]
    public async Task UpdateCheckComparesTheProgramWithTheFtpServer()
    {
        // The FTP root holds an IxvaTra folder, which matches FTPFolderName below, with newer
        // program and updater files.
        var root = Directory.CreateTempSubdirectory().FullName;
        var folder = Directory.CreateDirectory(Path.Combine(root, "IxvaTra")).FullName;
        File.WriteAllText(Path.Combine(folder, "IxvaTra.exe"), "program 2");
        File.WriteAllText(Path.Combine(folder, "IxvaTraUpdater.exe"), "updater 2");
        // The local program differs from the server's copy and the local updater is gone, so the
        // first check has something to update.
        File.WriteAllText(AppConfig.AppExe, "program 1");
        File.Delete(AppConfig.UpdaterExe);
        (AppConfig.FTPHost, AppConfig.FTPCredits, AppConfig.FTPFolderName) = ("127.0.0.1", new NetworkCredential("ixvatra", "ixvatra"), "IxvaTra");

        // pyftpdlib serves the root folder on port 21 with the same user name and password as
        // FTPCredits. PYTHONPATH points python3 at the system's packages.
        using var ftp = Process.Start(new ProcessStartInfo("python3",
            $"-m pyftpdlib -i 127.0.0.1 -p 21 -u ixvatra -P ixvatra -d {root}")
        {
            Environment = { ["PYTHONPATH"] = "/usr/lib/python3/dist-packages" },
            RedirectStandardError = true,
        });
        try
        {
            // Polls the port up to 50 times, 200 ms apart (about 10 seconds), until the server
            // accepts connections.
            for (var tries = 0; !await Listens(21) && tries < 50; tries++)
                await Task.Delay(200);
            var viewModel = new LoginPageViewModel();

            // CheckUpdate reports an update, downloads the updater and gives it the server file's
            // modification time. The cast to int truncates, so any gap under one second passes.
            Assert.True(await viewModel.CheckUpdate());
            Assert.Equal("updater 2", File.ReadAllText(AppConfig.UpdaterExe));
            Assert.Equal(0, (int)(File.GetLastWriteTimeUtc(Path.Combine(folder, "IxvaTraUpdater.exe")) - File.GetLastWriteTimeUtc(AppConfig.UpdaterExe)).TotalSeconds);

            // Once the local program matches the server's in content and in time, no update is
            // reported.
            File.Copy(Path.Combine(folder, "IxvaTra.exe"), AppConfig.AppExe, true);
            File.SetLastWriteTimeUtc(AppConfig.AppExe, File.GetLastWriteTimeUtc(Path.Combine(folder, "IxvaTra.exe")));
            Assert.False(await viewModel.CheckUpdate());
        }
        finally
        {
            // The server process is killed even when an assertion fails.
            ftp.Kill();
        }
    }

    /// <summary>
    /// Gives true when a TCP connection to the loopback port succeeds. A refused connection throws
    /// SocketException and gives false.
    /// </summary>
    private static async Task<bool> Listens(int port)
    {
        using var client = new System.Net.Sockets.TcpClient();
        try
        {
            await client.ConnectAsync(IPAddress.Loopback, port);
            return true;
        }
        catch (System.Net.Sockets.SocketException)
        {
            return false;
        }
    }

    [Fact]
    public async Task LoginGivesTheAccountsCompaniesAndRefusesAWrongPassword()
    {
        var url = await StandIns.ServerUrl();
        var viewModel = new LoginPageViewModel();

        var users = await viewModel.Login("demo", "Demo.2026");
        Assert.Equal(["Anadolu Gıda", "Ege Tekstil"], users.Select(x => x.CompanyShortName));
        Assert.Equal(IxviRen.Providers.Izibiz, users[1].Providers.Single().Provider);
        Assert.Equal(url + "/EDM", users[0].Providers.Single().EInvoiceLink);
        Assert.True(viewModel.IsEnabledElements);

        var error = await Assert.ThrowsAsync<Exception>(() => viewModel.Login("demo", "yanlış"));
        Assert.Equal("Kullanıcı Adı ve Şifrenizi Kontrol Ediniz.", error.Message);
    }
}
