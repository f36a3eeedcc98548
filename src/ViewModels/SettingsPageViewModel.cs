/*
 * Imports an account-mapping Excel sheet into a JSON file, builds the blank template for that
 * sheet, loads the saved mappings into a bindable collection, and appends new integrator users to
 * a users JSON file. ImportCardsExcel merges the parsed rows into any existing file by Identifier,
 * writes the result, then hands the same JSON to FillCardsList so CardsInList matches what was
 * saved. AddUser looks up endpoint addresses in ProviderList by provider and publishes the new
 * user through MessagingCenter after it is written. IsBusy is a flag for the view, which reads its
 * inverse through IsElementsEnabled.
 */
using ClosedXML.Excel;
using IxvaTra.Entities;
using IxvaTra.Logger;
using IxvaTra.Services.Messaging;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Data;
using static IxvaTra.Entities.IxviRen;

namespace IxvaTra.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        private bool isBusy;

        /// <summary>
        /// Derived only from IsBusy and has no field of its own, so it changes only when the IsBusy
        /// setter raises a notification for it.
        /// </summary>
        public bool IsElementsEnabled => !IsBusy;

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                // Both names are raised because bindings to IsElementsEnabled would otherwise keep
                // the old value when IsBusy changes.
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(IsElementsEnabled));
            }
        }

        /// <summary>
        /// Returns a message for the user and a success flag instead of throwing; any exception is
        /// logged and reported with a fixed message.
        /// </summary>
        public async Task<(string message, bool status)> ImportCardsExcel(string path)
        {
            try
            {
                List<CardsModel> newRows = new List<CardsModel>();

                using (XLWorkbook excelWorkbook = new XLWorkbook(path))
                {
                    // The sheet name must match the one CreateCardsExcel writes, so a filled-in
                    // template can be imported back.
                    var excelWorksheet = excelWorkbook.Worksheets.FirstOrDefault(x => x.Name == "Cari Eşleştirme");

                    if (excelWorksheet == null)
                        return ("Lütfen referans excel dosyasını kullanın.", false);

                    foreach (var row in excelWorksheet.RowsUsed())
                    {
                        // The first used row is treated as the header and skipped, so data must
                        // start on the row after it.
                        if (row.RowNumber() == excelWorksheet.FirstRow().RowNumber())
                            continue;

                        // Column 1 is read as Code and column 2 as Identifier, both trimmed; other
                        // columns are ignored.
                        newRows.Add(new CardsModel() { Code = row.Cell(1).Value.ToString().Trim(), Identifier = row.Cell(2).Value.ToString().Trim() });
                    }
                }

                string json = "";

                if (File.Exists(AppConfig.CardsJsonPath))
                {
                    List<CardsModel> oldRows = JsonConvert.DeserializeObject<List<CardsModel>>(
                        await File.ReadAllTextAsync(AppConfig.CardsJsonPath));

                    foreach (var newRow in newRows)
                    {
                        // Identifier is the merge key: with saved [{A,1}] and sheet rows
                        // [{B,1},{C,2}] the result is [{B,1},{C,2}]. Rows sharing an Identifier
                        // within one sheet collapse to the last Code here, but are all kept when
                        // no file exists yet.
                        var oldRow = oldRows.FirstOrDefault(x => x.Identifier == newRow.Identifier);

                        if (oldRow == null)
                            oldRows.Add(newRow);
                        else
                            oldRow.Code = newRow.Code;
                    }

                    json = JsonConvert.SerializeObject(oldRows);
                }
                else
                {
                    json = JsonConvert.SerializeObject(newRows);
                }

                await File.WriteAllTextAsync(AppConfig.CardsJsonPath, json);
                // The JSON just written is passed along so FillCardsList does not read the file
                // again.
                await FillCardsList(json);

                return ("Aktarım başarıyla tamamlandı.", true);
            }
            catch (Exception ex)
            {
                Logger.Logger.AddLog(ex);
                return ("Lütfen aktarım işlemini excel dosyasını kapatıp yapınız.", false);
            }
        }

        /// <summary>
        /// Returns a new workbook holding only the header columns; the caller owns it and must save
        /// and dispose it.
        /// </summary>
        public XLWorkbook CreateCardsExcel()
        {
            DataTable customerTable = new DataTable("Excel");
            customerTable = AddColumnsToDataTable(customerTable, typeof(string), "Code", "Cari Kodu");
            customerTable = AddColumnsToDataTable(customerTable, typeof(string), "Identifier", "VKN/TCKN");

            XLWorkbook wb = new XLWorkbook();
            // The column names Code and Identifier become the header cells.
            wb.Worksheets.Add(customerTable, "Cari Eşleştirme");

            return wb;
        }

        /// <summary>
        /// With no JSON given, the saved file is read; if it is missing the list stays cleared and
        /// empty.
        /// </summary>
        public async Task FillCardsList(string json = "")
        {
            CardsInList.Clear();

            // The else binds to the inner if, so it runs only when json is blank and the file does
            // not exist.
            if (string.IsNullOrWhiteSpace(json))
                if (File.Exists(AppConfig.CardsJsonPath))
                    json = await File.ReadAllTextAsync(AppConfig.CardsJsonPath);
                else
                    return;

            JsonConvert.DeserializeObject<List<CardsModel>>(json).ForEach(x => CardsInList.Add(x));
        }

        /// <summary>
        /// One user entry is built with the same name and password used for both API and portal
        /// access, and it is marked as the main integrator.
        /// </summary>
        public async Task AddUser(string apiUsername, string apiPassword,Providers provider)
        {
            InvoiceDownloaderUser userData = new InvoiceDownloaderUser()
            {
                CompanyShortName = apiUsername,
                Providers = new List<IntegratorInfo>()
                {
                    new IntegratorInfo(){
                        APIPassword = apiPassword,
                        APIUsername = apiUsername,
                        IsMainIntegrator = true,
                        PortalPassword = apiPassword,
                        PortalUsername = apiUsername,
                        Provider = provider,
                        AuthLink = this.ProviderList.FirstOrDefault(x => x.Item2 == provider).Item1.AuthLink,
                        EArchiveLink = this.ProviderList.FirstOrDefault(x => x.Item2 == provider).Item1.EArchiveLink,
                        EInvoiceLink = this.ProviderList.FirstOrDefault(x => x.Item2 == provider).Item1.EInvoiceLink,
                        PortalLink = this.ProviderList.FirstOrDefault(x => x.Item2 == provider).Item1.PortalLink,
                    }
                }
            };

            // A missing file is created with a one-item list; otherwise the entry is appended,
            // with no check for an existing user of the same name.
            if (!File.Exists(AppConfig.UsersDataFile))
            {
                await File.WriteAllTextAsync(AppConfig.UsersDataFile, JsonConvert.SerializeObject(new List<InvoiceDownloaderUser>()
                {
                    userData
                }));
            }
            else
            {
                List<InvoiceDownloaderUser> otherUserList = JsonConvert.DeserializeObject<List<InvoiceDownloaderUser>>(
                    await File.ReadAllTextAsync(AppConfig.UsersDataFile));

                otherUserList.Add(userData);

                await File.WriteAllTextAsync(AppConfig.UsersDataFile, JsonConvert.SerializeObject(otherUserList));
            }

            // Sent only after the file write finishes, so subscribers that reload the file will
            // see the new user.
            MessagingCenter.Send(this, "NewUserAdded", userData);
        }

        /// <summary>
        /// Adds the column to the given table and returns that same instance so calls can be
        /// chained.
        /// </summary>
        private DataTable AddColumnsToDataTable(DataTable custTable, Type variableType, string columnName, string caption)
        {
            DataColumn workCol = new DataColumn()
            {
                DataType = variableType,
                ColumnName = columnName,
                Caption = caption,
                ReadOnly = false
            };

            custTable.Columns.Add(workCol);

            return custTable;
        }

        public ObservableCollection<CardsModel> CardsInList { get; set; } = new ObservableCollection<CardsModel>();

        /// <summary>
        /// Maps each provider value to its endpoint addresses; AddUser finds an entry by matching
        /// Item2 and copies the four links from Item1.
        /// </summary>
        public List<(UrlInfo, Providers)> ProviderList = new List<(UrlInfo, Providers)>()
        {
            (new UrlInfo(){
                AuthLink="https://portal2.edmbilisim.com.tr/EFaturaEDM/EFaturaEDM.svc",
                EArchiveLink="https://portal2.edmbilisim.com.tr/EFaturaEDM/EFaturaEDM.svc",
                EInvoiceLink="https://portal2.edmbilisim.com.tr/EFaturaEDM/EFaturaEDM.svc",
                PortalLink="https://nlbui.edmbilisim.com.tr/EFaturaUI/Login.aspx"
            }, Providers.EDM),

            (new UrlInfo(){
                AuthLink="https://efatura.izibiz.com.tr:2483/AuthenticationWS?wsdl",
                EArchiveLink="https://efatura.izibiz.com.tr:2453/EIArchiveWS/EFaturaArchive?wsdl",
                EInvoiceLink="https://efatura.izibiz.com.tr:2443/EFaturaOIB?wsdl",
                PortalLink="https://portal.izibiz.com.tr/auth/login"
            }, Providers.Izibiz),

            (new UrlInfo(){
                AuthLink="https://efatura.uyumsoft.com.tr/services/Integration",
                EArchiveLink="https://efatura.uyumsoft.com.tr/services/Integration",
                EInvoiceLink="https://efatura.uyumsoft.com.tr/services/Integration",
                PortalLink="https://portal.uyumsoft.com.tr/"
            }, Providers.Uyumsoft),

            (new UrlInfo(){
                AuthLink="https://edonusumapi.uyum.com.tr/Services/Integration",
                EArchiveLink="https://edonusumapi.uyum.com.tr/Services/Integration",
                EInvoiceLink="https://edonusumapi.uyum.com.tr/Services/Integration",
                PortalLink="https://edonusum.uyum.com.tr"
            }, Providers.Uyum),

            (new UrlInfo(){
                AuthLink="http://api.nesbilgi.com.tr",
                EArchiveLink="http://api.nesbilgi.com.tr",
                EInvoiceLink="http://api.nesbilgi.com.tr",
                PortalLink="http://portal.nesbilgi.com.tr"
            }, Providers.Nes),

            (new UrlInfo(){
                AuthLink="https://edocumentapi.mysoft.com.tr",
                EArchiveLink="https://edocumentapi.mysoft.com.tr",
                EInvoiceLink="https://edocumentapi.mysoft.com.tr",
                PortalLink="https://portal.mysoft.com.tr/"
            }, Providers.MySoft)
        };
    }
}
