using System.IO.Compression;
using ClosedXML.Excel;
using IxvaTra.Entities;
using IxvaTra.Entities.Extensions;
using IxvaTra.ViewModels;
using Newtonsoft.Json;
using PdfSharp.Pdf.IO;
using Xunit;

namespace IxvaTra.Tests;

/// <summary>
/// The exports of Anadolu Gıda's outgoing invoices of October to December: ANG2026000000031 and
/// ANG2026000000038 to Boğaziçi Market, and the e-archive ANA2026000000007 to Ayşe Yılmaz.
/// </summary>
public class ExportTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test writes into its own
    /// empty temporary folder. The single-PDF test counts every file in that folder and relies on
    /// it holding nothing else.
    /// </summary>
    private readonly string output = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Set only by Selection, so Selection must run before any export call. The zip tests also read
    /// this view model's HeadersOutList after the export.
    /// </summary>
    private MainPageViewModel viewModel;
    private InvoiceDownloaderUser user;

    /// <summary>The selected rows as MainPage hands them on: clones with IsOut set.</summary>
    private async Task<List<InvoiceProps>> Selection()
    {
        var users = await StandIns.Login();
        user = users[0];
        viewModel = new MainPageViewModel(users) { StartDate = new DateTime(2026, 10, 1), EndDate = new DateTime(2026, 12, 31) };
        await viewModel.GetHeaders(user, true);
        // After the sort, ANG2026000000031 sits at index 1, which
        // AFailedDownloadMarksItsRowAndIsLeftOut relies on when it changes list[1].
        return viewModel.HeadersOutList.OrderBy(x => x.InvoiceNumber).Select(x => (InvoiceProps)x.Clone()).ToList();
    }

    /// <summary>
    /// Single() throws unless the workbook has exactly one worksheet, so each Excel test also
    /// checks that its export writes one sheet.
    /// </summary>
    private static IXLWorksheet Sheet(string file) => new XLWorkbook(file).Worksheets.Single();

    [Fact]
    public async Task SinglePdfsAreNamedAfterTheirInvoices()
    {
        var list = await Selection();
        await viewModel.GetInvoicesWithSinglePdf(list, user, output);

        Assert.Equal(["ANA2026000000007.pdf", "ANG2026000000031.pdf", "ANG2026000000038.pdf"],
            Directory.GetFiles(output).Select(Path.GetFileName).Order());
        Assert.Equal(1, PdfReader.Open(Path.Combine(output, "ANG2026000000031.pdf"), PdfDocumentOpenMode.Import).PageCount);
    }

    [Fact]
    public async Task BulkPdfJoinsThePagesOfAllInvoices()
    {
        var file = Path.Combine(output, "toplu.pdf");
        var list = await Selection();
        await viewModel.GetInvoicesWithBulkPDF(list, user, file);

        // Three pages for the three invoices, and ProgressOut at 100 shows that the bulk export
        // reports its completion on the view model.
        Assert.Equal(3, PdfReader.Open(file, PdfDocumentOpenMode.Import).PageCount);
        Assert.Equal(100, viewModel.ProgressOut);
    }

    [Fact]
    public async Task MaterialsExcelHasARowPerInvoiceLine()
    {
        var file = Path.Combine(output, "malzemeli.xlsx");
        var list = await Selection();
        await viewModel.GetInvoicesWithExcelAndMaterials(list, user, file);

        var sheet = Sheet(file);
        // Data starts at row 2, so a last used row of 8 means seven invoice lines in all.
        // ANA2026000000007's lines fill rows 2 to 5, ahead of ANG2026000000031's first line in row
        // 6.
        Assert.Equal(8, sheet.LastRowUsed().RowNumber());
        // Column 2 is left out of the comparison. The figures agree with each other: 3 × 320 gives
        // 960, and 10 % of 960 gives 96. In row 6, 120 × 310 gives 37200, with 3720 at 10 %.
        Assert.Equal(["ANA2026000000007", "Ayşe Yılmaz", "12345678901", "Zeytinyağı 1 L", "3", "320", "10", "96", "960"],
            sheet.Row(2).Cells(1, 10).Where(x => x.Address.ColumnNumber != 2).Select(x => x.Value.ToString()));
        Assert.Equal(["ANG2026000000031", "Boğaziçi Market A.Ş.", "4444444444", "Zeytinyağı 1 L", "120", "310", "10", "3720", "37200"],
            sheet.Row(6).Cells(1, 10).Where(x => x.Address.ColumnNumber != 2).Select(x => x.Value.ToString()));
    }

    [Fact]
    public async Task LucaExcelPutsTheCounterpartysAccountCodeInFront()
    {
        // The card ties account code 120.01.001 to Boğaziçi Market's identifier 4444444444, so
        // only that counterparty's rows should get a code. The file is deleted at the end of the
        // test.
        await File.WriteAllTextAsync(AppConfig.CardsJsonPath,
            JsonConvert.SerializeObject(new[] { new CardsModel { Code = "120.01.001", Identifier = "4444444444" } }));
        var file = Path.Combine(output, "luca.xlsx");
        var list = await Selection();
        await viewModel.GetInvoicesWithExcelForLuca(list, user, file);

        var sheet = Sheet(file);
        Assert.Equal("Cari Kodu", sheet.Cell(1, 1).Value);
        // Row 2 is Ayşe Yılmaz's e-archive invoice, whose identifier has no card, so its code cell
        // stays empty. Row 4 carries Boğaziçi Market's identifier and gets the card's code.
        Assert.Equal(("", "12345678901"), (sheet.Cell(2, 1).Value.ToString(), sheet.Cell(2, 5).Value.ToString()));
        Assert.Equal(("120.01.001", "4444444444"), (sheet.Cell(4, 1).Value.ToString(), sheet.Cell(4, 5).Value.ToString()));
        File.Delete(AppConfig.CardsJsonPath);
    }

    [Fact]
    public async Task ExcelHasARowPerInvoiceWithItsTotalsAndStatus()
    {
        var file = Path.Combine(output, "excel.xlsx");
        var list = await Selection();
        await viewModel.GetInvoicesWithExcel(list, user, file);

        var sheet = Sheet(file);
        // A title row plus one row per invoice gives 4. Row 4 is the last invoice by number,
        // ANG2026000000038, where 34100 plus 341 gives the total 34441.
        Assert.Equal(4, sheet.LastRowUsed().RowNumber());
        Assert.Equal(["ANG2026000000038", "Boğaziçi Market A.Ş.", "4444444444", "34100", "341", "34441", "Unknown"],
            sheet.Row(4).Cells(1, 8).Where(x => x.Address.ColumnNumber != 2).Select(x => x.Value.ToString()));
    }

    [Fact]
    public async Task BaBsReportSumsEachCounterpartyUnderTheFormsName()
    {
        var file = Path.Combine(output, "bs.xlsx");
        var list = await Selection();
        await viewModel.GetInvoicesWithBABSReport(list, "BS", user, file);

        var sheet = Sheet(file);
        // The sheet takes its name from the form argument passed in, BS here.
        Assert.Equal("BS", sheet.Name);
        // Rows are per counterparty, not per invoice. The title row and two counterparties give 3,
        // and Boğaziçi Market's two invoices are counted and summed into one row.
        Assert.Equal(3, sheet.LastRowUsed().RowNumber());
        Assert.Equal(["12345678901", "Ayşe Yılmaz", "1", "1110"], sheet.Row(2).Cells(1, 4).Select(x => x.Value.ToString()));
        Assert.Equal(["4444444444", "Boğaziçi Market A.Ş.", "2", "116400"], sheet.Row(3).Cells(1, 4).Select(x => x.Value.ToString()));
    }

    [Fact]
    public async Task ZipHoldsTheUblFilesAndMarksTheRows()
    {
        var file = Path.Combine(output, "ubl.zip");
        var list = await Selection();
        await viewModel.GetInvoicesInZip(list, user, file);

        using var zip = ZipFile.OpenRead(file);
        // Entries are named by invoice number and appear in the order of the sorted selection.
        Assert.Equal(["ANA2026000000007.xml", "ANG2026000000031.xml", "ANG2026000000038.xml"], zip.Entries.Select(x => x.Name));
        // The flags are checked on the view model's own rows, not on the clones passed in, so the
        // export must write its results back to HeadersOutList.
        Assert.All(viewModel.HeadersOutList, x => Assert.True(x.IsDownloaded && x.IsProcessed && x.ErrorDescription == ""));
    }

    [Fact]
    public async Task AFailedDownloadMarksItsRowAndIsLeftOut()
    {
        var list = await Selection();
        var missing = viewModel.HeadersOutList.Single(x => x.InvoiceNumber == "ANG2026000000031");
        // The row in HeadersOutList and its clone at list[1] both get the new UUID, so the invoice
        // whose download fails is the same one the test then inspects.
        missing.UUID = list[1].UUID = "00000000-0000-0000-0000-000000000000";
        var file = Path.Combine(output, "ubl.zip");

        await viewModel.GetInvoicesInZip(list, user, file);

        using var zip = ZipFile.OpenRead(file);
        // The failed invoice is left out of the archive while the other two are still written.
        Assert.Equal(["ANA2026000000007.xml", "ANG2026000000038.xml"], zip.Entries.Select(x => x.Name));
        // The description joins the download failure and the processing failure that follows from
        // it.
        Assert.Equal("Fatura İndirelemedi Fatura İndirilmediğinden İşlenemedi", missing.ErrorDescription);
        Assert.NotEqual("", missing.BackgroundColor);
        // The failed row is coloured and has neither flag set.
        Assert.False(missing.IsDownloaded || missing.IsProcessed);
    }
}
