// Stand-in for GarleNiaInvoiceAPI's clients, one per integrator. Each awaits the shared HTTP code
// in its own async methods, so a failure's stack trace names the integrator.
namespace GarleNiaInvoiceAPI
{
    public class EDM(string link, string username, string password) : IInvoiceClient
    {
        private readonly InvoiceServiceConnection connection = new(link, username, password);

        public async Task<List<InvoiceHeader>> GetInvoiceHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate) =>
            await connection.GetHeadersAsync(direction, startDate, endDate);

        public async Task<string> DownloadInvoiceAsync(InvoiceDirection direction, string uuid) =>
            await connection.DownloadAsync(direction, uuid);
    }

    public class Izibiz(string link, string username, string password) : IInvoiceClient
    {
        private readonly InvoiceServiceConnection connection = new(link, username, password);

        public async Task<List<InvoiceHeader>> GetInvoiceHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate) =>
            await connection.GetHeadersAsync(direction, startDate, endDate);

        public async Task<string> DownloadInvoiceAsync(InvoiceDirection direction, string uuid) =>
            await connection.DownloadAsync(direction, uuid);
    }

    public class Nes(string link, string username, string password) : IInvoiceClient
    {
        private readonly InvoiceServiceConnection connection = new(link, username, password);

        public async Task<List<InvoiceHeader>> GetInvoiceHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate) =>
            await connection.GetHeadersAsync(direction, startDate, endDate);

        public async Task<string> DownloadInvoiceAsync(InvoiceDirection direction, string uuid) =>
            await connection.DownloadAsync(direction, uuid);
    }

    public class MySoft(string link, string username, string password) : IInvoiceClient
    {
        private readonly InvoiceServiceConnection connection = new(link, username, password);

        public async Task<List<InvoiceHeader>> GetInvoiceHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate) =>
            await connection.GetHeadersAsync(direction, startDate, endDate);

        public async Task<string> DownloadInvoiceAsync(InvoiceDirection direction, string uuid) =>
            await connection.DownloadAsync(direction, uuid);
    }
}

namespace GarleNiaInvoiceAPI.Types.Uyumsoft2EInvoiceService._2009._11
{
    /// <summary>The client of Uyumsoft, which Uyum's service also answers.</summary>
    public class Uyumsoft(string link, string username, string password) : IInvoiceClient
    {
        private readonly InvoiceServiceConnection connection = new(link, username, password);

        public async Task<List<InvoiceHeader>> GetInvoiceHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate) =>
            await connection.GetHeadersAsync(direction, startDate, endDate);

        public async Task<string> DownloadInvoiceAsync(InvoiceDirection direction, string uuid) =>
            await connection.DownloadAsync(direction, uuid);
    }
}
