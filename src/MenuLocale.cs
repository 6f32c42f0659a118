/*
 * Returns short menu strings by language code and key index. An unknown code falls back to the
 * English array. Keys are array positions, so every array must list the same eight entries in the
 * same order, and index 2 keeps a {0} placeholder for a count.
 */
namespace BrinoLio;

internal static class MenuLocale
{
    /// <summary>
    /// Codes match exactly, so "TR" or "xx" both get English. For example, Get("xx", 6) returns
    /// "Settings". A key outside 0 to 7 throws IndexOutOfRangeException.
    /// </summary>
    public static string Get(string language, int key)
    {
        return Text.GetValueOrDefault(language, Text["en"])[key];
    }

    /// <summary>
    /// Entry order in each array: new window, bookmark import, import count, nothing found, zoom,
    /// print, settings, menu.
    /// </summary>
    private static readonly Dictionary<string, string[]> Text = new()
    {
        ["tr"] = ["Yeni pencere", "Chrome favorilerini al", "{0} yeni yer imi içe aktarıldı", "Yeni Chrome yer imi bulunamadı", "Yakınlaştırma", "Yazdır", "Ayarlar", "Menü"],
        ["az"] = ["Yeni pəncərə", "Chrome əlfəcinlərini al", "{0} yeni əlfəcin idxal edildi", "Yeni Chrome əlfəcini tapılmadı", "Miqyas", "Çap et", "Parametrlər", "Menyu"],
        ["kk"] = ["Жаңа терезе", "Chrome бетбелгілерін алу", "{0} жаңа бетбелгі импортталды", "Жаңа Chrome бетбелгісі табылмады", "Масштаб", "Басып шығару", "Параметрлер", "Мәзір"],
        ["ky"] = ["Жаңы терезе", "Chrome кыстармаларын ал", "{0} жаңы кыстарма импорттолду", "Жаңы Chrome кыстармасы табылган жок", "Масштаб", "Басып чыгаруу", "Жөндөөлөр", "Меню"],
        ["uz"] = ["Yangi oyna", "Chrome xatcho‘plarini olish", "{0} ta yangi xatcho‘p import qilindi", "Yangi Chrome xatcho‘plari topilmadi", "Masshtab", "Chop etish", "Sozlamalar", "Menyu"],
        ["tk"] = ["Täze penjire", "Chrome belliklerini al", "{0} täze bellik import edildi", "Täze Chrome belligi tapylmady", "Ulaltmak", "Çap et", "Sazlamalar", "Menýu"],
        ["de"] = ["Neues Fenster", "Chrome-Lesezeichen laden", "{0} neue Lesezeichen importiert", "Keine neuen Chrome-Lesezeichen gefunden", "Zoom", "Drucken", "Einstellungen", "Menü"],
        ["en"] = ["New window", "Get Chrome bookmarks", "{0} new bookmarks imported", "No new Chrome bookmarks found", "Zoom", "Print", "Settings", "Menu"],
        ["fr"] = ["Nouvelle fenêtre", "Récupérer les favoris Chrome", "{0} nouveaux favoris importés", "Aucun nouveau favori Chrome trouvé", "Zoom", "Imprimer", "Paramètres", "Menu"],
        ["it"] = ["Nuova finestra", "Importa preferiti Chrome", "{0} nuovi preferiti importati", "Nessun nuovo preferito di Chrome trovato", "Zoom", "Stampa", "Impostazioni", "Menu"],
        ["ru"] = ["Новое окно", "Получить закладки Chrome", "Импортировано новых закладок: {0}", "Новых закладок Chrome не найдено", "Масштаб", "Печать", "Настройки", "Меню"]
    };
}
