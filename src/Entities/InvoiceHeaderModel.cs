/*
 * Models invoice headers. InvoiceProps carries what a later download needs: the UUID, provider,
 * direction and e-archive flag. InvoiceHeaderModel adds the marks that an export run sets on a
 * row, and each mark raises PropertyChanged so a bound view redraws it.
 */
using System.ComponentModel;

namespace IxvaTra.Entities
{
    /// <summary>
    /// An integrator's status text is parsed into these names ignoring case, and text that fails to
    /// parse becomes Unknown.
    /// </summary>
    public enum InvoiceStatus { Approved, Waiting, Unknown, Ready, Canceled, Discarded }

    /// <summary>An invoice header with what a later download needs.</summary>
    public class InvoiceProps
    {
        public string UUID { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime TransactionDate { get; set; }
        public string SenderName { get; set; }
        public string SenderIdentifier { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverIdentifier { get; set; }
        public InvoiceStatus EnumStatus { get; set; }
        public IxviRen.Providers Provider { get; set; }
        public bool IsEArchive { get; set; }
        public bool IsOut { get; set; }
    }

    /// <summary>A grid row: the header and what an export run marks on it.</summary>
    public class InvoiceHeaderModel : InvoiceProps, INotifyPropertyChanged
    {
        /// <summary>
        /// Marks start false and empty, so a new row shows no error and no highlight.
        /// </summary>
        private bool isDownloaded;
        private bool isProcessed;
        private string errorDescription = "";
        private string backgroundColor = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDownloaded { get => isDownloaded; set => Set(ref isDownloaded, value, nameof(IsDownloaded)); }
        public bool IsProcessed { get => isProcessed; set => Set(ref isProcessed, value, nameof(IsProcessed)); }
        public string ErrorDescription { get => errorDescription; set => Set(ref errorDescription, value, nameof(ErrorDescription)); }
        public string BackgroundColor { get => backgroundColor; set => Set(ref backgroundColor, value, nameof(BackgroundColor)); }

        /// <summary>
        /// Raises PropertyChanged on every assignment, whether or not the value changed.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
