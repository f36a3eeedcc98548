namespace IxvaTra.Entities
{
    public static class UserSettings
    {
        public static InvoiceDownloaderUser SelectedUser { get; set; }

        /// <summary>The integrators that the settings window has turned off.</summary>
        public static List<HYEntities.Providers> DisabledProviders { get; set; } = new();
    }
}
