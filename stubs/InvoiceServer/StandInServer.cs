// Stand-in for the maker's login service and the integrators' e-invoice services (see Program.cs).
// accounts.json holds the login accounts and their companies, whose integrator links are stored
// relative and answered absolute with this server's address. invoices/{API user}/{in|out|earchive}/
// {status}/ holds each API user's UBL-TR files; the headers it lists are read from them.
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace InvoiceServer
{
    public static class StandInServer
    {
        private static readonly XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private static readonly XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        public record LoginRequest(string Username, string Password);

        public record InvoiceHeader(string UUID, string ID, DateTime IssueDate, string SenderName, string SenderIdentifier,
            string ReceiverName, string ReceiverIdentifier, string Status);

        public static WebApplication Create(string url, string dataPath)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(dataPath, "accounts.json"))).AsArray();

            // The login service: the account's companies, with absolute links, or 401.
            app.MapPost("/login", (LoginRequest login, HttpRequest request) =>
            {
                var account = accounts.FirstOrDefault(x => (string)x["Username"] == login.Username && (string)x["Password"] == login.Password);
                if (account == null)
                    return Results.Unauthorized();
                var companies = account["Companies"].DeepClone();
                foreach (var integrator in companies.AsArray().SelectMany(x => x["Providers"].AsArray()))
                    foreach (var link in new[] { "AuthLink", "EArchiveLink", "EInvoiceLink", "PortalLink" })
                        integrator[link] = $"{request.Scheme}://{request.Host}{integrator[link]}";
                return Results.Text(companies.ToJsonString(), "application/json");
            });

            // An integrator's service: the headers of a direction and date range, and one invoice.
            app.MapGet("/{service}/invoices", (string service, string direction, DateTime startDate, DateTime endDate, HttpRequest request) =>
            {
                var folder = InvoiceFolder(accounts, dataPath, service, direction, request);
                if (folder == null)
                    return Results.Unauthorized();
                var headers = Files(folder)
                    .Select(file => Header(XDocument.Load(file), Path.GetFileName(Path.GetDirectoryName(file))))
                    .Where(x => x.IssueDate >= startDate.Date && x.IssueDate <= endDate.Date)
                    .OrderBy(x => x.IssueDate);
                return Results.Json(headers);
            });

            app.MapGet("/{service}/invoices/{uuid}", (string service, string uuid, string direction, HttpRequest request) =>
            {
                var folder = InvoiceFolder(accounts, dataPath, service, direction, request);
                if (folder == null)
                    return Results.Unauthorized();
                var file = Files(folder)
                    .FirstOrDefault(x => XDocument.Load(x).Root.Element(cbc + "UUID")?.Value == uuid);
                return file == null ? Results.NotFound() : Results.Text(File.ReadAllText(file), "application/xml", Encoding.UTF8);
            });
            return app;
        }

        /// <summary>
        /// The invoice folder of the API user in the request's basic credentials, when the user's
        /// password matches and the service is the link of that user's integrator for the direction.
        /// </summary>
        private static string InvoiceFolder(JsonArray accounts, string dataPath, string service, string direction, HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
                return null;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..])).Split(':', 2);
            var linkName = direction == "EArchive" ? "EArchiveLink" : "EInvoiceLink";
            var integrator = accounts.SelectMany(x => x["Companies"].AsArray()).SelectMany(x => x["Providers"].AsArray())
                .FirstOrDefault(x => (string)x["APIUsername"] == credentials[0] && (string)x["APIPassword"] == credentials.ElementAtOrDefault(1));
            if (integrator == null || (string)integrator[linkName] != "/" + service || direction is not ("In" or "Out" or "EArchive"))
                return null;
            return Path.Combine(dataPath, "invoices", credentials[0], direction.ToLowerInvariant());
        }

        private static string[] Files(string folder) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories) : [];

        private static InvoiceHeader Header(XDocument ubl, string status)
        {
            var root = ubl.Root;
            var (supplierName, supplierId) = Party(root.Element(cac + "AccountingSupplierParty"));
            var (customerName, customerId) = Party(root.Element(cac + "AccountingCustomerParty"));
            return new InvoiceHeader(root.Element(cbc + "UUID").Value, root.Element(cbc + "ID").Value,
                DateTime.Parse(root.Element(cbc + "IssueDate").Value), supplierName, supplierId, customerName, customerId, status);
        }

        private static (string Name, string Identifier) Party(XElement role)
        {
            var party = role.Element(cac + "Party");
            var person = party.Element(cac + "Person");
            return (party.Element(cac + "PartyName")?.Element(cbc + "Name")?.Value
                    ?? $"{person?.Element(cbc + "FirstName")?.Value} {person?.Element(cbc + "FamilyName")?.Value}",
                party.Element(cac + "PartyIdentification").Element(cbc + "ID").Value);
        }
    }
}
