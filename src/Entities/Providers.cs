namespace IxvaTra.Entities
{
    public static class IxviRen
    {
        /// <summary>The integrators a company's API user belongs to.</summary>
        public enum Providers { EDM, Izibiz, Uyumsoft, Uyum, Nes, MySoft }
    }

    public static class HYEntities
    {
        /// <summary>The integrator services that can be turned off.</summary>
        public enum Providers { Edm, IzibizEfatura, Nes, Uyumsoft, EArchive, MySoft }
    }
}
