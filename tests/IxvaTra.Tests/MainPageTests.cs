/*
 * Runs MainPageViewModel against the local HTTP server that StandIns starts, logging in there to
 * get the sample companies. Each test opens the view model on a date range, fetches incoming or
 * outgoing invoice headers for one company, and checks the lists, progress values, provider
 * filtering, error stack traces, HTML preview or company list. The static
 * UserSettings.DisabledProviders is restored in a finally block because it outlives the test.
 */
using System.Net;
using System.Net.Sockets;
using IxvaTra.Entities;
using IxvaTra.Entities.Extensions;
using IxvaTra.ViewModels;
using Xunit;

namespace IxvaTra.Tests;

public class MainPageTests
{
    /// <summary>
    /// Logs in first so the users come from the server's login response, and returns them with the
    /// view model because tests pick a company by index.
    /// </summary>
    private static async Task<(MainPageViewModel ViewModel, List<InvoiceDownloaderUser> Users)> Open(string start, string end)
    {
        var users = await StandIns.Login();
        return (new MainPageViewModel(users) { StartDate = DateTime.Parse(start), EndDate = DateTime.Parse(end) }, users);
    }

    [Fact]
    public async Task HeadersOfBothDirectionsComeWithinTheDateRange()
    {
        var (viewModel, users) = await Open("2026-11-01", "2026-11-30");

        // false asks for incoming headers, which fill HeadersInList; the expected pairs are
        // compared in list order, without sorting.
        await viewModel.GetHeaders(users[0], false);
        Assert.Equal([("MRM2026000000045", InvoiceStatus.Waiting), ("KYT2026000000019", InvoiceStatus.Canceled)],
            viewModel.HeadersInList.Select(x => (x.InvoiceNumber, x.EnumStatus)));
        Assert.Equal("Marmara Ambalaj Ltd. Şti.", viewModel.HeadersInList[0].SenderName);
        // ProgressIn ends at 100 once the incoming fetch completes.
        Assert.Equal(100, viewModel.ProgressIn);

        // The range is widened to the end of December before the outgoing fetch, and the outgoing
        // list is sorted by invoice number before comparing.
        viewModel.EndDate = DateTime.Parse("2026-12-31");
        await viewModel.GetHeaders(users[0], true);
        Assert.Equal([("ANA2026000000007", InvoiceStatus.Approved, true), ("ANG2026000000038", InvoiceStatus.Unknown, false)],
            viewModel.HeadersOutList.Select(x => (x.InvoiceNumber, x.EnumStatus, x.IsEArchive)).OrderBy(x => x.InvoiceNumber));
        Assert.All(viewModel.HeadersOutList, x => Assert.True(x.IsOut));
        // Clearing with true resets the outgoing bar, so ProgressOut drops to 0.
        viewModel.SetProgressBarClear(true);
        Assert.Equal(0, viewModel.ProgressOut);
    }

    [Fact]
    public async Task TurnedOffIntegratorsAndEArchiveAreLeftOut()
    {
        var (viewModel, users) = await Open("2026-10-01", "2026-12-31");
        // A single user carrying every provider of both logged-in companies, so one fetch covers
        // both.
        var both = new InvoiceDownloaderUser { Providers = [.. users.SelectMany(x => x.Providers)] };
        try
        {
            // Turning off the first two kinds leaves only the ANG invoices, and turning off Edm
            // instead leaves only EGT2026000000102, so a disabled provider's headers are dropped.
            UserSettings.DisabledProviders = [HYEntities.Providers.IzibizEfatura, HYEntities.Providers.EArchive];
            await viewModel.GetHeaders(both, true);
            Assert.Equal(["ANG2026000000031", "ANG2026000000038"], viewModel.HeadersOutList.Select(x => x.InvoiceNumber));

            UserSettings.DisabledProviders = [HYEntities.Providers.Edm];
            await viewModel.GetHeaders(both, true);
            Assert.Equal(["EGT2026000000102"], viewModel.HeadersOutList.Select(x => x.InvoiceNumber));
        }
        finally
        {
            // Reset so later tests see no provider turned off; tests run one at a time, as
            // StandIns sets.
            UserSettings.DisabledProviders = [];
        }
    }

    [Fact]
    public async Task AnUnreachableIntegratorsFailureNamesItInTheStackTrace()
    {
        var (viewModel, users) = await Open("2026-10-01", "2026-12-31");
        // Port 0 lets the OS pick a free port, and stopping the listener at once leaves it closed,
        // so the request to it fails to connect.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The link is changed on the clone rather than on users[1].
        var izibiz = users[1].Clone();
        izibiz.Providers[0].EInvoiceLink = $"http://127.0.0.1:{closedPort}/IzibizEFatura";

        var error = await Assert.ThrowsAnyAsync<Exception>(() => viewModel.GetHeaders(izibiz, false));

        // MainPage names the integrator by the first of these that the stack trace holds.
        Assert.Contains("Izi", error.StackTrace);
        // The other names must be absent, so the integrator picked from the trace is right
        // whatever order the names are tried in.
        Assert.DoesNotContain("Uyumsoft", error.StackTrace);
        Assert.DoesNotContain("Nes", error.StackTrace);
        Assert.DoesNotContain("MySoft", error.StackTrace);
    }

    [Fact]
    public async Task PreviewIsTheInvoicesHtmlFromItsEmbeddedXslt()
    {
        var (viewModel, users) = await Open("2026-11-01", "2026-11-30");
        await viewModel.GetHeaders(users[1], false);
        // Single requires exactly one incoming header for this company in November.
        var invoice = viewModel.HeadersInList.Single().Clone();

        var html = await viewModel.GetPreInvoice(invoice, users[1]);

        Assert.Contains("<h2>TICARIFATURA MRM2026000000051</h2>", html);
        Assert.Contains("Kargo Poşeti", html);
    }

    [Fact]
    public async Task CompanyListTakesUsersFromTheUsersFileAndNewUserMessages()
    {
        // Deleting the users file leaves only the users added here in it, so the expected list is
        // exact.
        File.Delete(AppConfig.UsersDataFile);
        var settings = new SettingsPageViewModel();
        await settings.AddUser("kayitli.nes", "p1", IxviRen.Providers.Nes);

        var (viewModel, _) = await Open("2026-11-01", "2026-11-30");
        await settings.AddUser("yeni.mysoft", "p2", IxviRen.Providers.MySoft);

        // Login companies come first, then the user already in the file when the view model was
        // made, then the one added after it.
        Assert.Equal(["Anadolu Gıda", "Ege Tekstil", "kayitli.nes", "yeni.mysoft"], viewModel.UserList.Select(x => x.CompanyShortName));
    }
}
