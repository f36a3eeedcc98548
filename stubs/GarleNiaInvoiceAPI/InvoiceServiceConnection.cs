// Stand-in for GarleNiaInvoiceAPI, the integrators' client library (not served by any registry).
// The HTTP calls that every integrator's client shares: list the invoice headers of a direction
// and date range, and download one invoice's UBL-TR XML, with the API user name and password.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace GarleNiaInvoiceAPI
{
    public enum InvoiceDirection { In, Out, EArchive }

    public class InvoiceHeader
    {
        public string UUID { get; set; }
        public string ID { get; set; }
        public DateTime IssueDate { get; set; }
        public string SenderName { get; set; }
        public string SenderIdentifier { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverIdentifier { get; set; }
        public string Status { get; set; }
    }

    public interface IInvoiceClient
    {
        Task<List<InvoiceHeader>> GetInvoiceHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate);
        Task<string> DownloadInvoiceAsync(InvoiceDirection direction, string uuid);
    }

    internal class InvoiceServiceConnection(string link, string username, string password)
    {
        private static readonly HttpClient http = new();

        public async Task<List<InvoiceHeader>> GetHeadersAsync(InvoiceDirection direction, DateTime startDate, DateTime endDate) =>
            JsonSerializer.Deserialize<List<InvoiceHeader>>(
                await GetAsync($"invoices?direction={direction}&startDate={startDate:yyyy-MM-dd}&endDate={endDate:yyyy-MM-dd}"),
                JsonSerializerOptions.Web);

        public Task<string> DownloadAsync(InvoiceDirection direction, string uuid) =>
            GetAsync($"invoices/{Uri.EscapeDataString(uuid)}?direction={direction}");

        private async Task<string> GetAsync(string query)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"{link.TrimEnd('/')}/{query}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}")));
            using var response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
