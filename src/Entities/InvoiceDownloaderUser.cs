namespace IxvaTra.Entities
{
    /// <summary>A company with the integrator API users it fetches its invoices with.</summary>
    public class InvoiceDownloaderUser
    {
        public string CompanyShortName { get; set; }
        public List<IntegratorInfo> Providers { get; set; } = new();
    }

    public class UrlInfo
    {
        public string AuthLink { get; set; }
        public string EArchiveLink { get; set; }
        public string EInvoiceLink { get; set; }
        public string PortalLink { get; set; }
    }

    public class IntegratorInfo : UrlInfo
    {
        public IxviRen.Providers Provider { get; set; }
        public string APIUsername { get; set; }
        public string APIPassword { get; set; }
        public string PortalUsername { get; set; }
        public string PortalPassword { get; set; }
        public bool IsMainIntegrator { get; set; }
    }

    /// <summary>A row of the account-code list: VKN/TCKN to Cari Kodu.</summary>
    public class CardsModel
    {
        public string Code { get; set; }
        public string Identifier { get; set; }
    }
}
