/*
 * Tests SettingsPageViewModel's user adding and card import against the files named in AppConfig.
 * Users are checked through the users JSON file and the NewUserAdded message; cards through a
 * workbook built from the view model's own template, the resulting CardsInList and the cards JSON
 * file.
 */
using ClosedXML.Excel;
using IxvaTra.Entities;
using IxvaTra.Services.Messaging;
using IxvaTra.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace IxvaTra.Tests;

public class SettingsTests
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own view model.
    /// </summary>
    private readonly SettingsPageViewModel viewModel = new();

    [Fact]
    public async Task AddUserExtendsTheUsersFileAndAnnouncesTheUser()
    {
        File.Delete(AppConfig.UsersDataFile);
        var announced = new List<InvoiceDownloaderUser>();
        // Collects what AddUser announces with the NewUserAdded message.
        MessagingCenter.Subscribe<SettingsPageViewModel, InvoiceDownloaderUser>("NewUserAdded", (sender, user) => announced.Add(user));

        await viewModel.AddUser("birinci.edm", "p1", IxviRen.Providers.EDM);
        await viewModel.AddUser("ikinci.uyum", "p2", IxviRen.Providers.Uyum);

        var stored = JsonConvert.DeserializeObject<List<InvoiceDownloaderUser>>(File.ReadAllText(AppConfig.UsersDataFile));
        // Users are stored in the order added, each with one provider holding the API username.
        Assert.Equal(["birinci.edm", "ikinci.uyum"], stored.Select(x => x.Providers.Single().APIUsername));
        Assert.Equal("https://edonusumapi.uyum.com.tr/Services/Integration", stored[1].Providers[0].EInvoiceLink);
        // The announced short name is the username passed in.
        Assert.Equal(["birinci.edm", "ikinci.uyum"], announced.Select(x => x.CompanyShortName));
    }

    [Fact]
    public async Task ImportMergesTheSheetIntoTheStoredCardsByIdentifier()
    {
        await File.WriteAllTextAsync(AppConfig.CardsJsonPath, JsonConvert.SerializeObject(new[]
        {
            new CardsModel { Code = "120.01", Identifier = "1111111111" },
            new CardsModel { Code = "120.02", Identifier = "2222222222" },
        }));
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Cari.xlsx");
        // Starting from CreateCardsExcel gives the sheet name the import requires; rows 2 and 3
        // hold code in column 1 and identifier in column 2.
        using (var workbook = viewModel.CreateCardsExcel())
        {
            var sheet = workbook.Worksheet("Cari Eşleştirme");
            sheet.Cell(2, 1).Value = "320.05";
            sheet.Cell(2, 2).Value = "2222222222";
            sheet.Cell(3, 1).Value = "120.03";
            sheet.Cell(3, 2).Value = "3333333333";
            workbook.SaveAs(file);
        }

        Assert.Equal(("Aktarım başarıyla tamamlandı.", true), await viewModel.ImportCardsExcel(file));

        // 2222222222 matches a stored card, so its code becomes 320.05 in place; 3333333333 is
        // new, so 120.03 is appended.
        Assert.Equal([("120.01", "1111111111"), ("320.05", "2222222222"), ("120.03", "3333333333")],
            viewModel.CardsInList.Select(x => (x.Code, x.Identifier)));
        Assert.Equal(JsonConvert.SerializeObject(viewModel.CardsInList), await File.ReadAllTextAsync(AppConfig.CardsJsonPath));
        // Removed so later tests do not start with these cards.
        File.Delete(AppConfig.CardsJsonPath);
    }

    [Fact]
    public async Task ImportRejectsAWorkbookWithoutTheCardsSheet()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Baska.xlsx");
        using (var workbook = new XLWorkbook())
        {
            // Only a sheet named differently from the template's is present, so the import returns
            // false.
            workbook.Worksheets.Add("Sayfa1").Cell(1, 1).Value = "Cari Kodu";
            workbook.SaveAs(file);
        }

        Assert.Equal(("Lütfen referans excel dosyasını kullanın.", false), await viewModel.ImportCardsExcel(file));
    }
}
