using System.Configuration;
using System.Net;

namespace IxvaTra.Entities
{
    /// <summary>
    /// The settings of App.config, settable so that another service can be pointed at, and the
    /// program's own paths.
    /// </summary>
    public static class AppConfig
    {
        public static string ApiUrl { get; set; } = ConfigurationManager.AppSettings["ApiUrl"];
        public static string FTPHost { get; set; } = ConfigurationManager.AppSettings["FTPHost"];
        public static NetworkCredential FTPCredits { get; set; } =
            new(ConfigurationManager.AppSettings["FTPUser"], ConfigurationManager.AppSettings["FTPPassword"]);
        public static string FTPFolderName { get; set; } = ConfigurationManager.AppSettings["FTPFolderName"];
        public static string BrowserPath { get; set; } = ConfigurationManager.AppSettings["BrowserPath"];

        public static string LocalPath => AppContext.BaseDirectory;
        public static string AppExe => Path.Combine(LocalPath, "IxvaTra.exe");
        public static string UpdaterExe => Path.Combine(LocalPath, "IxvaTraUpdater.exe");

        /// <summary>The per-user data folder, created when first asked for.</summary>
        public static string DataPath => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IxvaTra")).FullName;
        public static string CardsJsonPath => Path.Combine(DataPath, "Cards.json");
        public static string UsersDataFile => Path.Combine(DataPath, "Users.json");
        public static string LogFile => Path.Combine(DataPath, "Log.txt");
        public static string WorkPath => Path.Combine(DataPath, "Work");

        /// <summary>A new folder for the files of one export run.</summary>
        public static string CreateWorkDirectory() =>
            Directory.CreateDirectory(Path.Combine(WorkPath, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>Removes the work folders that earlier runs left.</summary>
        public static void DeleteOldDirectories()
        {
            if (!Directory.Exists(WorkPath))
                return;
            foreach (var directory in Directory.GetDirectories(WorkPath))
                Directory.Delete(directory, true);
        }
    }
}
