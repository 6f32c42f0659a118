/*
 * Supplies the update-ready texts in eleven languages: a full notice asking the user to restart,
 * and a shorter install label. Each falls back to English for unknown language codes.
 */
namespace BrinoLio;

internal static class UpdateLocale
{
    /// <summary>
    /// Returns the full restart notice. Matching is exact and case-sensitive, so "DE" or "de-DE"
    /// get English.
    /// </summary>
    public static string Get(string language) =>
        Text.GetValueOrDefault(language, Text["en"]);

    /// <summary>
    /// Returns the shorter label, which ends in an install verb, with the same English fallback as
    /// Get.
    /// </summary>
    public static string MenuAction(string language) =>
        InstallAction.GetValueOrDefault(language, InstallAction["en"]);

    /// <summary>
    /// Keep the same language codes as InstallAction so a language gets both texts in its own
    /// language. "en" must stay, because both lookups read it directly and would throw without it.
    /// </summary>
    private static readonly Dictionary<string, string> Text = new()
    {
        ["tr"] = "Güncelleme hazır — yüklemek için tarayıcıyı kapatıp yeniden aç",
        ["az"] = "Yeniləmə hazırdır — quraşdırmaq üçün brauzeri bağlayıb yenidən açın",
        ["kk"] = "Жаңарту дайын — орнату үшін браузерді жауып, қайта ашыңыз",
        ["ky"] = "Жаңыртуу даяр — орнотуу үчүн браузерди жаап, кайра ачыңыз",
        ["uz"] = "Yangilanish tayyor — o‘rnatish uchun brauzerni yopib, qayta oching",
        ["tk"] = "Täzelenme taýýar — gurmak üçin brauzeri ýapyp, täzeden açyň",
        ["de"] = "Update bereit — Browser schließen und erneut öffnen, um es zu installieren",
        ["en"] = "Update ready — close and reopen the browser to install it",
        ["fr"] = "Mise à jour prête — fermez puis rouvrez le navigateur pour l’installer",
        ["it"] = "Aggiornamento pronto — chiudi e riapri il browser per installarlo",
        ["ru"] = "Обновление готово — закройте и снова откройте браузер для установки",
    };

    /// <summary>
    /// Each entry repeats its language's "update ready" wording from Text, followed by the install
    /// verb.
    /// </summary>
    private static readonly Dictionary<string, string> InstallAction = new()
    {
        ["tr"] = "Güncelleme hazır — Yükle",
        ["az"] = "Yeniləmə hazırdır — Quraşdır",
        ["kk"] = "Жаңарту дайын — Орнату",
        ["ky"] = "Жаңыртуу даяр — Орнотуу",
        ["uz"] = "Yangilanish tayyor — O‘rnatish",
        ["tk"] = "Täzelenme taýýar — Gurmak",
        ["de"] = "Update bereit — Installieren",
        ["en"] = "Update ready — Install",
        ["fr"] = "Mise à jour prête — Installer",
        ["it"] = "Aggiornamento pronto — Installa",
        ["ru"] = "Обновление готово — Установить",
    };
}
