/*
 * Supplies the search page's five localized strings for each language code, with English as the
 * fallback.
 */
using System.Collections.Generic;

namespace BrinoLio;
internal static class SearchPageLocale
{
    /// <summary>
    /// Each array is indexed by key, matching how SearchPage.Build uses it: 0 is the placeholder, 1
    /// the loading text, 2 the no-results text, 3 the more button and 4 the error text. Every
    /// language must keep all five in this order.
    /// </summary>
    private static readonly Dictionary<string, string[]> Text = new Dictionary<string, string[]> { ["tr"] = ["Web’de ara...", "Aranıyor...", "Sonuç bulunamadı.", "Daha fazla göster", "Arama şu anda kullanılamıyor. Yeniden dene."], ["az"] = ["Vebdə axtar...", "Axtarılır...", "Nəticə tapılmadı.", "Daha çox göstər", "Axtarış hazırda işləmir. Yenidən cəhd edin."], ["kk"] = ["Вебтен іздеу...", "Ізделуде...", "Нәтиже табылмады.", "Көбірек көрсету", "Іздеу қазір қолжетімсіз. Қайталап көріңіз."], ["ky"] = ["Желеден издөө...", "Изделүүдө...", "Жыйынтык табылган жок.", "Дагы көрсөтүү", "Издөө азыр жеткиликсиз. Кайра аракет кылыңыз."], ["uz"] = ["Internetda qidirish...", "Qidirilmoqda...", "Natija topilmadi.", "Ko‘proq ko‘rsatish", "Qidiruv hozir ishlamayapti. Qayta urinib ko‘ring."], ["tk"] = ["Webde gözle...", "Gözlenýär...", "Netije tapylmady.", "Has köp görkez", "Gözleg häzir elýeterli däl. Gaýtadan synanyşyň."], ["de"] = ["Im Web suchen...", "Suche läuft...", "Keine Ergebnisse gefunden.", "Mehr anzeigen", "Die Suche ist gerade nicht verfügbar. Erneut versuchen."], ["en"] = ["Search the web...", "Searching...", "No results found.", "Show more", "Search is unavailable right now. Try again."], ["fr"] = ["Rechercher sur le Web...", "Recherche en cours...", "Aucun résultat trouvé.", "Afficher plus", "La recherche est indisponible. Réessayez."], ["it"] = ["Cerca nel Web...", "Ricerca in corso...", "Nessun risultato trovato.", "Mostra altro", "La ricerca non è disponibile. Riprova."], ["ru"] = ["Поиск в интернете...", "Поиск...", "Ничего не найдено.", "Показать ещё", "Поиск сейчас недоступен. Повторите попытку."] };
    /// <summary>
    /// The lookup is exact and case-sensitive, so "en-US" or "TR" falls back to English, and a key
    /// outside 0 to 4 throws IndexOutOfRangeException.
    /// </summary>
    public static string Get(string language, int key) => Text.GetValueOrDefault(language, Text["en"])[key];
}
