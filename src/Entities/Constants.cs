/*
 * Texts shown to the user: the login failure and a row's download and skip notes. Also the color
 * that highlights a failed row.
 */
namespace IxvaTra.Entities
{
    public static class Constants
    {
        public const string LoginFailed = "Kullanıcı Adı ve Şifrenizi Kontrol Ediniz.";
        public const string DownloadFailed = "Fatura İndirelemedi";
        public const string NotProcessed = "Fatura İndirilmediğinden İşlenemedi";
        public const string ErrorColor = "#FFC7CE";
    }
}
