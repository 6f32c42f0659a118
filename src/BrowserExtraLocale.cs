/*
 * Supplies the localized labels for search filters and the tab list, with one row per language
 * code. Get returns one label by position.
 */
namespace BrinoLio;

internal static class BrowserExtraLocale
{
    // All · Shopping · Images · Videos · Search your tabs · Tabs · Recently closed
    private static readonly Dictionary<string, string[]> Text = new()
    {
        ["tr"] = ["Tümü", "Alışveriş", "Resimler", "Videolar", "Sekmelerinizde arayın", "Sekmeler", "Kapatılan sekmeler"],
        ["az"] = ["Hamısı", "Alış-veriş", "Şəkillər", "Videolar", "Vərəqlərdə axtarın", "Vərəqlər", "Bağlanan vərəqlər"],
        ["kk"] = ["Барлығы", "Сатып алу", "Суреттер", "Бейнелер", "Қойындылардан іздеу", "Қойындылар", "Жабылған қойындылар"],
        ["ky"] = ["Баары", "Соода", "Сүрөттөр", "Видеолор", "Өтмөктөрдөн издөө", "Өтмөктөр", "Жабылган өтмөктөр"],
        ["uz"] = ["Barchasi", "Xaridlar", "Rasmlar", "Videolar", "Varaqlardan qidirish", "Varaqlar", "Yopilgan varaqlar"],
        ["tk"] = ["Hemmesi", "Söwda", "Suratlar", "Wideolar", "Sahypalarda gözle", "Sahypalar", "Ýapylan sahypalar"],
        ["de"] = ["Alle", "Shopping", "Bilder", "Videos", "Tabs durchsuchen", "Tabs", "Geschlossene Tabs"],
        ["en"] = ["All", "Shopping", "Images", "Videos", "Search your tabs", "Tabs", "Recently closed"],
        ["fr"] = ["Tout", "Achats", "Images", "Vidéos", "Rechercher dans les onglets", "Onglets", "Onglets fermés"],
        ["it"] = ["Tutti", "Shopping", "Immagini", "Video", "Cerca nelle schede", "Schede", "Schede chiuse"],
        ["ru"] = ["Все", "Покупки", "Картинки", "Видео", "Поиск по вкладкам", "Вкладки", "Закрытые вкладки"],
    };

    /// <summary>
    /// An unrecognized language code falls back to the "en" row. An index outside 0 to 6 throws
    /// IndexOutOfRangeException. For example, Get("de", 5) returns "Tabs".
    /// </summary>
    public static string Get(string language, int key)
        => Text.GetValueOrDefault(language, Text["en"])[key];
}
