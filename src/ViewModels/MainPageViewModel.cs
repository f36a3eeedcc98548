/*
 * Backs the main page. It fills a company's incoming and outgoing header lists for the date range,
 * previews one invoice as HTML, and exports chosen invoices as PDFs, Excel sheets or a zip. Every
 * export goes through ForEachInvoice, which downloads each invoice's UBL-TR into a new work
 * folder, marks its grid row and hands the file to the export's own step. CreateClient picks the
 * integrator client by provider and e-archive flag. SetProgress reports each direction's progress
 * from 0 to 100.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;
using System.Xml.Xsl;
using ClosedXML.Excel;
using GarleNiaInvoiceAPI;
using GarleNiaInvoiceAPI.Types.Uyumsoft2EInvoiceService._2009._11;
using IxvaTra.Entities;
using IxvaTra.Services.Messaging;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace IxvaTra.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// UBL namespaces of aggregate (cac) and basic (cbc) elements. Every lookup in this class
        /// pairs a local name with one of them, and a name in the wrong namespace finds nothing.
        /// </summary>
        private static readonly XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private static readonly XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        private DateTime? startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private DateTime? endDate = DateTime.Today;
        private bool isMenuOpened;
        private double progressIn;
        private double progressOut;

        /// <summary>
        /// The companies are the login's, then those stored in the users file, then each one that
        /// a later "NewUserAdded" message carries.
        /// </summary>
        public MainPageViewModel(List<InvoiceDownloaderUser> userList)
        {
            UserList = new ObservableCollection<InvoiceDownloaderUser>(userList);
            // Stored companies are appended after the login's with no duplicate check, so a
            // company that is in both shows twice.
            if (File.Exists(AppConfig.UsersDataFile))
                JsonConvert.DeserializeObject<List<InvoiceDownloaderUser>>(File.ReadAllText(AppConfig.UsersDataFile)).ForEach(UserList.Add);
            // The static MessagingCenter holds this callback, and with it this view model, for the
            // rest of the process.
            MessagingCenter.Subscribe<SettingsPageViewModel, InvoiceDownloaderUser>("NewUserAdded", (sender, user) => UserList.Add(user));
        }

        #region Properties

        public ObservableCollection<InvoiceDownloaderUser> UserList { get; }
        /// <summary>
        /// The grid rows of each direction. ForEachInvoice finds the row to mark here by UUID, so
        /// rows that GetHeaders has refreshed away get no marks.
        /// </summary>
        public ObservableCollection<InvoiceHeaderModel> HeadersInList { get; } = new();
        public ObservableCollection<InvoiceHeaderModel> HeadersOutList { get; } = new();

        public DateTime? StartDate
        {
            get => startDate;
            set { startDate = value; OnPropertyChanged(nameof(StartDate)); }
        }

        public DateTime? EndDate
        {
            get => endDate;
            set { endDate = value; OnPropertyChanged(nameof(EndDate)); }
        }

        public bool IsMenuOpened
        {
            get => isMenuOpened;
            set { isMenuOpened = value; OnPropertyChanged(nameof(IsMenuOpened)); }
        }

        /// <summary>The progress of the incoming grid's work, 0 to 100.</summary>
        public double ProgressIn
        {
            get => progressIn;
            set { progressIn = value; OnPropertyChanged(nameof(ProgressIn)); }
        }

        /// <summary>The progress of the outgoing grid's work, 0 to 100.</summary>
        public double ProgressOut
        {
            get => progressOut;
            set { progressOut = value; OnPropertyChanged(nameof(ProgressOut)); }
        }

        #endregion

        #region Headers and preview

        public void SetProgressBarClear(bool isOut) => SetProgress(isOut, 0);

        /// <summary>
        /// Refills the direction's list from each of the company's integrators that the settings
        /// have not turned off; outgoing also brings their e-archive invoices unless EArchive is
        /// turned off. An integrator's failure propagates.
        /// </summary>
        public async Task GetHeaders(InvoiceDownloaderUser user, bool isOut)
        {
            var headers = isOut ? HeadersOutList : HeadersInList;
            // The list is cleared before any call, so when an integrator throws midway it keeps
            // only the headers of the calls before it.
            headers.Clear();
            var withEArchive = isOut && !UserSettings.DisabledProviders.Contains(HYEntities.Providers.EArchive);
            // Outgoing with e-archive on gives two calls per integrator. A company with EDM and
            // Uyum then gets four outgoing calls but only two incoming ones. Turning off Uyumsoft
            // also drops Uyum, since ToHYProvider maps both to it.
            var calls = user.Providers.Where(x => !UserSettings.DisabledProviders.Contains(ToHYProvider(x.Provider)))
                .SelectMany(x => withEArchive ? new[] { (x, false), (x, true) } : new[] { (x, false) }).ToList();

            for (var i = 0; i < calls.Count; i++)
            {
                var (integrator, isEArchive) = calls[i];
                // StartDate.Value and EndDate.Value throw InvalidOperationException when a date is
                // cleared. Only the date part is sent.
                var found = await CreateClient(integrator, isEArchive)
                    .GetInvoiceHeadersAsync(Direction(isOut, isEArchive), StartDate.Value.Date, EndDate.Value.Date);
                // Status text matches ignoring case, so "approved" gives Approved. Enum.TryParse
                // also takes numbers, so "1" gives Waiting. Text that fails to parse gives
                // Unknown.
                foreach (var header in found)
                    headers.Add(new InvoiceHeaderModel
                    {
                        UUID = header.UUID,
                        InvoiceNumber = header.ID,
                        TransactionDate = header.IssueDate,
                        SenderName = header.SenderName,
                        SenderIdentifier = header.SenderIdentifier,
                        ReceiverName = header.ReceiverName,
                        ReceiverIdentifier = header.ReceiverIdentifier,
                        EnumStatus = Enum.TryParse<InvoiceStatus>(header.Status, true, out var status) ? status : InvoiceStatus.Unknown,
                        Provider = integrator.Provider,
                        IsEArchive = isEArchive,
                        IsOut = isOut,
                    });
                // With four calls the bar reads 25, 50, 75, then 100. With no calls the loop is
                // skipped and the bar keeps its value.
                SetProgress(isOut, 100.0 * (i + 1) / calls.Count);
            }
        }

        /// <summary>The invoice's HTML, made with the XSLT embedded in its UBL-TR.</summary>
        public async Task<string> GetPreInvoice(InvoiceProps invoice, InvoiceDownloaderUser user)
        {
            // The bar shows 50 after the download and 100 after the transform. If ToHtml throws,
            // it stays at 50.
            var ubl = await DownloadInvoice(invoice, user);
            SetProgress(invoice.IsOut, 50);
            var html = ToHtml(XDocument.Parse(ubl));
            SetProgress(invoice.IsOut, 100);
            return html;
        }

        #endregion

        #region Exports

        /// <summary>One PDF per invoice in dir, named after its invoice number.</summary>
        public async Task GetInvoicesWithSinglePdf(List<InvoiceProps> list, InvoiceDownloaderUser user, string dir)
        {
            // One headless browser serves the whole run and is disposed at its end.
            await using var browser = await LaunchBrowser();
            // Files are named by invoice number, so two invoices with the same number leave only
            // the later one's PDF.
            await ForEachInvoice(list, user, (invoice, path) =>
                SavePdf(browser, path, System.IO.Path.Combine(dir, invoice.InvoiceNumber + ".pdf")));
        }

        /// <summary>All the invoices in one PDF, in list order.</summary>
        public async Task GetInvoicesWithBulkPDF(List<InvoiceProps> list, InvoiceDownloaderUser user, string file)
        {
            // Collects the pages of each invoice's PDF. The browser is disposed in the inner block
            // before the merged file is saved.
            using var output = new PdfDocument();
            await using (var browser = await LaunchBrowser())
                await ForEachInvoice(list, user, async (invoice, path) =>
                {
                    // The invoice's PDF is written beside its XML in the work folder, so
                    // <uuid>.xml gives <uuid>.pdf. It is opened in Import mode, which PdfSharp
                    // needs for copying pages into another document.
                    var pdf = System.IO.Path.ChangeExtension(path, ".pdf");
                    await SavePdf(browser, path, pdf);
                    using var input = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
                    foreach (var page in input.Pages)
                        output.AddPage(page);
                });
            output.Save(file);
        }

        public Task GetInvoicesWithExcelAndMaterials(List<InvoiceProps> list, InvoiceDownloaderUser user, string file) =>
            SaveLinesExcel(list, user, file, null);

        /// <summary>The lines with the counterparty's Cari Kodu from the account-code list in front.</summary>
        public async Task GetInvoicesWithExcelForLuca(List<InvoiceProps> list, InvoiceDownloaderUser user, string file)
        {
            // Without the account-code file the list is empty, not null. The Cari Kodu column is
            // still written, but every cell in it is empty.
            var cards = File.Exists(AppConfig.CardsJsonPath)
                ? JsonConvert.DeserializeObject<List<CardsModel>>(await File.ReadAllTextAsync(AppConfig.CardsJsonPath))
                : new List<CardsModel>();
            await SaveLinesExcel(list, user, file, cards);
        }

        /// <summary>A row per invoice with its totals and status.</summary>
        public async Task GetInvoicesWithExcel(List<InvoiceProps> list, InvoiceDownloaderUser user, string file)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Faturalar");
            WriteRow(sheet, 1, "Fatura No", "Tarih", "Cari Adı", "VKN/TCKN", "KDV Hariç Tutar", "KDV", "Ödenecek Tutar", "Durum");
            var row = 1;
            await ForEachInvoice(list, user, (invoice, path) =>
            {
                var ubl = XDocument.Load(path);
                var (name, identifier) = Counterparty(ubl, invoice.IsOut);
                // Amount gives 0 for a missing total, and only the document's first TaxTotal is
                // read for the VAT.
                var total = ubl.Root.Element(cac + "LegalMonetaryTotal");
                WriteRow(sheet, ++row, invoice.InvoiceNumber, invoice.TransactionDate, name, identifier,
                    Amount(total, "TaxExclusiveAmount"), Amount(ubl.Root.Element(cac + "TaxTotal"), "TaxAmount"),
                    Amount(total, "PayableAmount"), invoice.EnumStatus.ToString());
                return Task.CompletedTask;
            });
            workbook.SaveAs(file);
        }

        /// <summary>A row per counterparty: name, number of invoices and total before VAT, under the form's name.</summary>
        public async Task GetInvoicesWithBABSReport(List<InvoiceProps> list, string form, InvoiceDownloaderUser user, string file)
        {
            var invoices = new List<(string Name, string Identifier, decimal Amount)>();
            await ForEachInvoice(list, user, (invoice, path) =>
            {
                var ubl = XDocument.Load(path);
                var (name, identifier) = Counterparty(ubl, invoice.IsOut);
                invoices.Add((name, identifier, Amount(ubl.Root.Element(cac + "LegalMonetaryTotal"), "TaxExclusiveAmount")));
                return Task.CompletedTask;
            });

            using var workbook = new XLWorkbook();
            // form becomes the sheet name, so it must meet Excel's sheet-name rules, or ClosedXML
            // throws. That means at most 31 characters and none of : \ / ? * [ ].
            var sheet = workbook.Worksheets.Add(form);
            WriteRow(sheet, 1, "VKN/TCKN", "Unvan", "Belge Sayısı", "KDV Hariç Tutar");
            var row = 1;
            // Rows are grouped by VKN/TCKN and take the name of the group's first invoice.
            // Counterparties without such an identifier share the key "" and one row. For example,
            // invoices of 100.00 and 250.50 give a count of 2 and 350.50.
            foreach (var group in invoices.GroupBy(x => x.Identifier))
                WriteRow(sheet, ++row, group.Key, group.First().Name, group.Count(), group.Sum(x => x.Amount));
            workbook.SaveAs(file);
        }

        /// <summary>A zip of the invoices' UBL-TR XML files.</summary>
        public async Task GetInvoicesInZip(List<InvoiceProps> list, InvoiceDownloaderUser user, string file)
        {
            // The archive owns the stream from File.Create, which overwrites an existing file, and
            // closes it at the end of the method. ZipArchive allows two entries with the same
            // name.
            using var zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create);
            await ForEachInvoice(list, user, (invoice, path) =>
            {
                zip.CreateEntryFromFile(path, invoice.InvoiceNumber + ".xml");
                return Task.CompletedTask;
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Downloads each invoice's UBL-TR into a work folder of the run and hands it to process,
        /// marking the grid row of the same invoice, not the clone in the list.
        /// </summary>
        private async Task ForEachInvoice(List<InvoiceProps> list, InvoiceDownloaderUser user, Func<InvoiceProps, string, Task> process)
        {
            // Each run writes into its own GUID-named folder under WorkPath, so runs never share
            // files. The XML files remain there after the run.
            var workPath = AppConfig.CreateWorkDirectory();
            for (var i = 0; i < list.Count; i++)
            {
                var invoice = list[i];
                // Marks go to the direction list's row with the same UUID. When none matches, a
                // throwaway model takes them and nothing shows.
                var row = (invoice.IsOut ? HeadersOutList : HeadersInList).FirstOrDefault(x => x.UUID == invoice.UUID)
                          ?? new InvoiceHeaderModel();
                var path = System.IO.Path.Combine(workPath, invoice.UUID + ".xml");
                try
                {
                    // A failure in either the download or the write is logged and marks the row
                    // instead of ending the run.
                    await File.WriteAllTextAsync(path, await DownloadInvoice(invoice, user));
                    row.IsDownloaded = true;
                }
                catch (Exception ex)
                {
                    Logger.Logger.AddLog(ex);
                    row.ErrorDescription = Constants.DownloadFailed;
                    row.BackgroundColor = Constants.ErrorColor;
                }

                // Only a downloaded invoice is processed. An exception from process is not caught
                // here and ends the run, leaving later invoices untouched.
                if (row.IsDownloaded)
                {
                    await process(invoice, path);
                    row.IsProcessed = true;
                }
                else
                    row.ErrorDescription = $"{row.ErrorDescription} {Constants.NotProcessed}".Trim();
                // With three invoices the bar reads about 33.3, then 66.7, then 100. An empty list
                // leaves it unchanged.
                SetProgress(invoice.IsOut, 100.0 * (i + 1) / list.Count);
            }
        }

        /// <summary>A row per invoice line; with cards, the counterparty's Cari Kodu in front.</summary>
        private async Task SaveLinesExcel(List<InvoiceProps> list, InvoiceDownloaderUser user, string file, List<CardsModel> cards)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Faturalar");
            var headers = new List<XLCellValue> { "Fatura No", "Tarih", "Cari Adı", "VKN/TCKN", "Malzeme", "Miktar", "Birim Fiyat", "KDV Oranı", "KDV Tutarı", "Tutar" };
            // With cards, Cari Kodu becomes column A and every other column moves one to the
            // right; the values below are shifted the same way.
            if (cards != null)
                headers.Insert(0, "Cari Kodu");
            WriteRow(sheet, 1, headers.ToArray());
            var row = 1;
            await ForEachInvoice(list, user, (invoice, path) =>
            {
                var ubl = XDocument.Load(path);
                var (name, identifier) = Counterparty(ubl, invoice.IsOut);
                // Writes one row per InvoiceLine. An invoice without lines writes no row but is
                // still marked processed.
                foreach (var line in ubl.Root.Elements(cac + "InvoiceLine"))
                {
                    // A line's VAT rate comes from its first TaxSubtotal's Percent, and each
                    // missing part gives 0 through Amount.
                    var tax = line.Element(cac + "TaxTotal");
                    var values = new List<XLCellValue>
                    {
                        invoice.InvoiceNumber, invoice.TransactionDate, name, identifier,
                        line.Element(cac + "Item")?.Element(cbc + "Name")?.Value ?? "", Amount(line, "InvoicedQuantity"),
                        Amount(line.Element(cac + "Price"), "PriceAmount"), Amount(tax?.Element(cac + "TaxSubtotal"), "Percent"),
                        Amount(tax, "TaxAmount"), Amount(line, "LineExtensionAmount"),
                    };
                    // Takes the code of the first card whose Identifier exactly equals the
                    // counterparty's. No match gives an empty cell.
                    if (cards != null)
                        values.Insert(0, cards.FirstOrDefault(x => x.Identifier == identifier)?.Code ?? "");
                    WriteRow(sheet, ++row, values.ToArray());
                }
                return Task.CompletedTask;
            });
            workbook.SaveAs(file);
        }

        private static void WriteRow(IXLWorksheet sheet, int row, params XLCellValue[] values)
        {
            for (var column = 0; column < values.Length; column++)
                sheet.Cell(row, column + 1).Value = values[column];
        }

        /// <summary>The supplier of an incoming invoice, the customer of an outgoing one.</summary>
        private static (string Name, string Identifier) Counterparty(XDocument ubl, bool isOut)
        {
            // Incoming invoices read AccountingSupplierParty, outgoing ones
            // AccountingCustomerParty. If that element or its Party is missing, a
            // NullReferenceException follows.
            var party = ubl.Root.Element(cac + (isOut ? "AccountingCustomerParty" : "AccountingSupplierParty")).Element(cac + "Party");
            var person = party.Element(cac + "Person");
            // A PartyName comes first. Otherwise the person's first and family names are joined by
            // a space and trimmed, so one missing name leaves the other.
            var name = party.Element(cac + "PartyName")?.Element(cbc + "Name")?.Value
                       ?? $"{person?.Element(cbc + "FirstName")?.Value} {person?.Element(cbc + "FamilyName")?.Value}".Trim();
            // Takes the first ID whose schemeID is VKN or TCKN. IDs of other schemes are skipped,
            // and having none gives an empty identifier.
            var identifier = party.Elements(cac + "PartyIdentification").Select(x => x.Element(cbc + "ID"))
                .FirstOrDefault(x => (string)x.Attribute("schemeID") is "VKN" or "TCKN")?.Value ?? "";
            return (name, identifier);
        }

        /// <summary>
        /// Parsing uses the invariant culture, so "1234.56" reads as 1234.56 on any machine. A
        /// missing parent or element gives 0, and non-numeric text throws FormatException.
        /// </summary>
        private static decimal Amount(XElement parent, string name) =>
            decimal.Parse(parent?.Element(cbc + name)?.Value ?? "0", CultureInfo.InvariantCulture);

        private static string ToHtml(XDocument ubl)
        {
            // The stylesheet is the first embedded attachment whose filename ends in .xslt, in any
            // case. Without one, First throws InvalidOperationException.
            var xslt = ubl.Descendants(cbc + "EmbeddedDocumentBinaryObject")
                .First(x => ((string)x.Attribute("filename") ?? "").EndsWith(".xslt", StringComparison.OrdinalIgnoreCase));
            var transform = new XslCompiledTransform();
            // Text that is not valid base64 throws FormatException.
            using (var reader = System.Xml.XmlReader.Create(new MemoryStream(Convert.FromBase64String(xslt.Value))))
                transform.Load(reader);
            using var writer = new StringWriter();
            transform.Transform(ubl.CreateReader(), null, writer);
            return writer.ToString();
        }

        private static Task<IBrowser> LaunchBrowser() => Puppeteer.LaunchAsync(new LaunchOptions
        {
            ExecutablePath = AppConfig.BrowserPath,
            Headless = true,
            // Chromium refuses to start as root on Linux without it.
            Args = OperatingSystem.IsWindows() ? [] : ["--no-sandbox"],
        });

        /// <summary>Prints the HTML of the UBL-TR file at ublPath to pdfPath.</summary>
        private static async Task SavePdf(IBrowser browser, string ublPath, string pdfPath)
        {
            await using var page = await browser.NewPageAsync();
            await page.SetContentAsync(ToHtml(XDocument.Load(ublPath)));
            await page.PdfAsync(pdfPath, new PdfOptions { Format = PaperFormat.A4, PrintBackground = true });
        }

        private static async Task<string> DownloadInvoice(InvoiceProps invoice, InvoiceDownloaderUser user)
        {
            // Uses the company's first integrator of the invoice's provider. If there is none,
            // First throws InvalidOperationException, and inside ForEachInvoice that counts as a
            // failed download.
            var integrator = user.Providers.First(x => x.Provider == invoice.Provider);
            return await CreateClient(integrator, invoice.IsEArchive)
                .DownloadInvoiceAsync(Direction(invoice.IsOut, invoice.IsEArchive), invoice.UUID);
        }

        private static IInvoiceClient CreateClient(IntegratorInfo integrator, bool isEArchive)
        {
            // The e-archive flag picks the service link. Uyum and Uyumsoft, which are not listed
            // below, get the Uyumsoft client.
            var link = isEArchive ? integrator.EArchiveLink : integrator.EInvoiceLink;
            return integrator.Provider switch
            {
                IxviRen.Providers.EDM => new EDM(link, integrator.APIUsername, integrator.APIPassword),
                IxviRen.Providers.Izibiz => new Izibiz(link, integrator.APIUsername, integrator.APIPassword),
                IxviRen.Providers.Nes => new Nes(link, integrator.APIUsername, integrator.APIPassword),
                IxviRen.Providers.MySoft => new MySoft(link, integrator.APIUsername, integrator.APIPassword),
                _ => new Uyumsoft(link, integrator.APIUsername, integrator.APIPassword),
            };
        }

        /// <summary>
        /// E-archive wins over direction: an outgoing e-archive invoice asks for EArchive, not Out.
        /// </summary>
        private static InvoiceDirection Direction(bool isOut, bool isEArchive) =>
            isEArchive ? InvoiceDirection.EArchive : isOut ? InvoiceDirection.Out : InvoiceDirection.In;

        /// <summary>The settings' name of an integrator: Uyumsoft and Uyum are both Uyumsoft.</summary>
        private static HYEntities.Providers ToHYProvider(IxviRen.Providers provider) => provider switch
        {
            IxviRen.Providers.EDM => HYEntities.Providers.Edm,
            IxviRen.Providers.Izibiz => HYEntities.Providers.IzibizEfatura,
            IxviRen.Providers.Nes => HYEntities.Providers.Nes,
            IxviRen.Providers.MySoft => HYEntities.Providers.MySoft,
            _ => HYEntities.Providers.Uyumsoft,
        };

        private void SetProgress(bool isOut, double value)
        {
            if (isOut)
                ProgressOut = value;
            else
                ProgressIn = value;
        }

        #endregion
    }
}
