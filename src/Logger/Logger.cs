using IxvaTra.Entities;

namespace IxvaTra.Logger
{
    public static class Logger
    {
        private static readonly object sync = new();

        /// <summary>Appends the exception, with the time, to the log file.</summary>
        public static void AddLog(Exception exception)
        {
            lock (sync)
                File.AppendAllText(AppConfig.LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {exception}{Environment.NewLine}");
        }
    }
}
