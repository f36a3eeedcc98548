/*
 * Logs in by posting the username and password as a JSON object to the /login path under
 * AppConfig.ApiUrl, then reads back the account's companies with their integrator users. A 401
 * throws Constants.LoginFailed, and any other failure status throws an HttpRequestException.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using IxvaTra.Entities;
using Newtonsoft.Json;

namespace IxvaTra.Services
{
    /// <summary>The maker's login service at AppConfig.ApiUrl.</summary>
    public class InvoiceAPIService
    {
        /// <summary>
        /// One static client serves every instance, so connections are reused across logins.
        /// </summary>
        private static readonly HttpClient client = new();

        /// <summary>The account's companies; wrong credentials throw Constants.LoginFailed.</summary>
        public async Task<List<InvoiceDownloaderUser>> LoginAsync(string username, string password)
        {
            using var content = new StringContent(JsonConvert.SerializeObject(new { Username = username, Password = password }),
                Encoding.UTF8, "application/json");
            using var response = await client.PostAsync($"{AppConfig.ApiUrl.TrimEnd('/')}/login", content);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new Exception(Constants.LoginFailed);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<List<InvoiceDownloaderUser>>(await response.Content.ReadAsStringAsync());
        }
    }
}
