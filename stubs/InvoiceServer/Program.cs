// Stand-in for the maker's login service and the integrators' e-invoice services, which cannot be
// had here. Start: dotnet run --project stubs/InvoiceServer [-- http://127.0.0.1:5080]
InvoiceServer.StandInServer.Create(args.FirstOrDefault() ?? "http://127.0.0.1:5080",
    Path.Combine(AppContext.BaseDirectory, "data")).Run();
