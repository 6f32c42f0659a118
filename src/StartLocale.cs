/*
 * Supplies the start page's eight interface strings in eleven languages, chosen by language code
 * and position, with English used for any code not in the table.
 */
namespace BrinoLio;

internal static class StartLocale
{
    /// <summary>
    /// Looks up the language's array, or the English one when the code is absent, and then indexes
    /// it. The match is exact and case-sensitive, so "es" and "DE" both get English: Get("es", 2)
    /// gives "News near you". A key outside 0 to 7 throws IndexOutOfRangeException.
    /// </summary>
    public static string Get(string language, int key) => Copy.GetValueOrDefault(language, Copy["en"])[key];

    /// <summary>
    /// Every array holds eight strings in the same order: search placeholder, recently visited
    /// label, news heading, local news label, refresh tooltip, city prompt, empty-news text, and
    /// the country name StartPage shows when no city is set. A new language needs all eight, and
    /// "en" must stay because both fallbacks in Get read it.
    /// </summary>
    private static readonly Dictionary<string, string[]> Copy = new()
    {
        ["tr"] = ["Web’de ara...", "Son ziyaret edilen", "Yakınındaki haberler", "Yerel haberler",
            "Haberleri yenile", "Şehir veya ülke", "Şu anda haber bulunamadı.", "Türkiye"],
        ["az"] = ["Vebdə axtar...", "Son ziyarət edilən", "Yaxınlıqdakı xəbərlər", "Yerli xəbərlər",
            "Xəbərləri yenilə", "Şəhər və ya ölkə", "Hazırda xəbər tapılmadı.", "Azərbaycan"],
        ["kk"] = ["Вебтен іздеу...", "Соңғы кірген сайт", "Жақын маңдағы жаңалықтар", "Жергілікті жаңалықтар",
            "Жаңалықтарды жаңарту", "Қала немесе ел", "Қазір жаңалық табылмады.", "Қазақстан"],
        ["ky"] = ["Желеден издөө...", "Акыркы кирген сайт", "Жакындагы жаңылыктар", "Жергиликтүү жаңылыктар",
            "Жаңылыктарды жаңыртуу", "Шаар же өлкө", "Азыр жаңылык табылган жок.", "Кыргызстан"],
        ["uz"] = ["Internetda qidirish...", "Oxirgi kirilgan sayt", "Yaqindagi yangiliklar", "Mahalliy yangiliklar",
            "Yangiliklarni yangilash", "Shahar yoki mamlakat", "Hozircha yangilik topilmadi.", "O‘zbekiston"],
        ["tk"] = ["Webde gözle...", "Soňky girilen sahypa", "Golaýdaky habarlar", "Ýerli habarlar",
            "Habarlary täzele", "Şäher ýa-da ýurt", "Häzir habar tapylmady.", "Türkmenistan"],
        ["de"] = ["Im Web suchen...", "Zuletzt besucht", "Nachrichten aus deiner Nähe", "Lokale Nachrichten",
            "Nachrichten aktualisieren", "Stadt oder Land", "Derzeit keine Nachrichten gefunden.", "Deutschland"],
        ["en"] = ["Search the web...", "Recently visited", "News near you", "Local news",
            "Refresh news", "City or country", "No news found right now.", "United States"],
        ["fr"] = ["Rechercher sur le Web...", "Visité récemment", "Actualités près de vous", "Actualités locales",
            "Actualiser les actualités", "Ville ou pays", "Aucune actualité trouvée pour le moment.", "France"],
        ["it"] = ["Cerca sul Web...", "Visitati di recente", "Notizie vicino a te", "Notizie locali",
            "Aggiorna le notizie", "Città o paese", "Nessuna notizia trovata al momento.", "Italia"],
        ["ru"] = ["Поиск в интернете...", "Недавно посещённые", "Новости рядом с вами", "Местные новости",
            "Обновить новости", "Город или страна", "Сейчас новостей не найдено.", "Россия"],
    };
}
