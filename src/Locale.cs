/*
 * Provides the browser's interface texts in eleven languages and the list offered for choosing
 * one. Get resolves a language code to its string array, defaulting to English, and indexes it by
 * key. SystemLanguage picks the starting code from the current UI culture, also defaulting to
 * English.
 */
using System.Globalization;

namespace BrinoLio;

/// <summary>
/// Holds only read-only tables, so calls need no setup and share no changing state.
/// </summary>
static class Locale
{
	/// <summary>
	/// Keys are positions, and every language lists the same texts in the same order. A new text
	/// must be added to each array at the same index, or a lookup past the end of a shorter array
	/// throws. In English, key 0 is the new-tab title and key 19 the message shown when the
	/// WebView2 runtime is missing.
	/// </summary>
	private static readonly Dictionary<string, string[]> Text = new()
	{
		["tr"] = ["Yeni sekme", "Adres veya arama yaz", "Geri", "İleri", "Yenile", "Ana sayfa", "Yer imlerine ekle", "Yer imlerinden kaldır", "Yer imleri", "Geçmiş", "İndirilenler", "Arama motoru", "Dil", "Geçmişi temizle", "Aç", "Henüz kayıt yok", "Kaydedildi", "İndirildi", "İndirme başarısız", "Microsoft WebView2 bulunamadı. Lütfen WebView2 Runtime yükleyin.", "İndirilenler klasörünü aç", "Sekmeyi kapat", "Ara", "Web'de ara veya adres yaz"],
		["az"] = ["Yeni vərəq", "Ünvan və ya axtarış yazın", "Geri", "İrəli", "Yenilə", "Ana səhifə", "Əlfəcinlərə əlavə et", "Əlfəcinlərdən sil", "Əlfəcinlər", "Tarixçə", "Endirilənlər", "Axtarış sistemi", "Dil", "Tarixçəni təmizlə", "Aç", "Hələ qeyd yoxdur", "Yadda saxlandı", "Endirildi", "Endirmə alınmadı", "Microsoft WebView2 tapılmadı. WebView2 Runtime quraşdırın.", "Endirilənlər qovluğunu aç", "Vərəqi bağla", "Axtar", "Vebdə axtar və ya ünvan yaz"],
		["kk"] = ["Жаңа қойынды", "Мекенжай не іздеу сөзін жазыңыз", "Артқа", "Алға", "Жаңарту", "Басты бет", "Бетбелгіге қосу", "Бетбелгіден алып тастау", "Бетбелгілер", "Тарих", "Жүктеулер", "Іздеу жүйесі", "Тіл", "Тарихты тазалау", "Ашу", "Әзірге жазба жоқ", "Сақталды", "Жүктелді", "Жүктеу сәтсіз аяқталды", "Microsoft WebView2 табылмады. WebView2 Runtime орнатыңыз.", "Жүктеулер қалтасын ашу", "Қойындыны жабу", "Іздеу", "Вебтен іздеңіз немесе мекенжай жазыңыз"],
		["ky"] = ["Жаңы өтмөк", "Дарек же издөө сөзүн жазыңыз", "Артка", "Алдыга", "Жаңыртуу", "Башкы бет", "Кыстармага кошуу", "Кыстармадан алып салуу", "Кыстармалар", "Таржымал", "Жүктөлгөндөр", "Издөө системасы", "Тил", "Таржымалды тазалоо", "Ачуу", "Азырынча жазуу жок", "Сакталды", "Жүктөлдү", "Жүктөө ишке ашкан жок", "Microsoft WebView2 табылган жок. WebView2 Runtime орнотуңуз.", "Жүктөлгөндөр папкасын ачуу", "Өтмөктү жабуу", "Издөө", "Желеден издеңиз же дарек жазыңыз"],
		["uz"]=["Yangi varaq","Manzil yoki qidiruvni yozing","Orqaga","Oldinga","Yangilash","Bosh sahifa","Xatcho‘plarga qo‘shish","Xatcho‘plardan olib tashlash","Xatcho‘plar","Tarix","Yuklamalar","Qidiruv tizimi","Til","Tarixni tozalash","Ochish","Hozircha yozuv yo‘q","Saqlandi","Yuklandi","Yuklash amalga oshmadi","Microsoft WebView2 topilmadi. WebView2 Runtime o‘rnating.","Yuklamalar jildini ochish","Varaqni yopish","Qidirish","Internetda qidiring yoki manzil yozing"],
		["tk"]=["Täze sahypa","Salgy ýa-da gözleg ýazyň","Yza","Öňe","Täzele","Baş sahypa","Belliklere goş","Belliklerden aýyr","Bellikler","Taryh","Ýüklenenler","Gözleg ulgamy","Dil","Taryhy arassala","Aç","Entek ýazgy ýok","Ýatda saklandy","Ýüklendi","Ýüklemek başartmady","Microsoft WebView2 tapylmady. WebView2 Runtime guruň.","Ýüklenenler bukjasyny aç","Sahypany ýap","Gözle","Webde gözläň ýa-da salgy ýazyň"],
		["de"] = ["Neuer Tab", "Adresse oder Suchbegriff eingeben", "Zurück", "Vorwärts", "Neu laden", "Startseite", "Lesezeichen hinzufügen", "Lesezeichen entfernen", "Lesezeichen", "Verlauf", "Downloads", "Suchmaschine", "Sprache", "Verlauf löschen", "Öffnen", "Noch keine Einträge", "Gespeichert", "Heruntergeladen", "Download fehlgeschlagen", "Microsoft WebView2 fehlt. Bitte WebView2 Runtime installieren.", "Downloadordner öffnen", "Tab schließen", "Suchen", "Im Web suchen oder Adresse eingeben"],
		["en"] = ["New tab", "Enter address or search", "Back", "Forward", "Reload", "Home", "Add bookmark", "Remove bookmark", "Bookmarks", "History", "Downloads", "Search engine", "Language", "Clear history", "Open", "No entries yet", "Saved", "Downloaded", "Download failed", "Microsoft WebView2 is missing. Please install WebView2 Runtime.", "Open Downloads folder", "Close tab", "Search", "Search the web or enter an address"],
		["fr"] = ["Nouvel onglet", "Saisir une adresse ou une recherche", "Retour", "Suivant", "Actualiser", "Accueil", "Ajouter aux favoris", "Retirer des favoris", "Favoris", "Historique", "Téléchargements", "Moteur de recherche", "Langue", "Effacer l’historique", "Ouvrir", "Aucun élément", "Enregistré", "Téléchargé", "Échec du téléchargement", "Microsoft WebView2 est absent. Installez WebView2 Runtime.", "Ouvrir le dossier Téléchargements", "Fermer l’onglet", "Rechercher", "Rechercher sur le Web ou saisir une adresse"],
		["it"] = ["Nuova scheda", "Inserisci indirizzo o ricerca", "Indietro", "Avanti", "Ricarica", "Pagina iniziale", "Aggiungi ai preferiti", "Rimuovi dai preferiti", "Preferiti", "Cronologia", "Download", "Motore di ricerca", "Lingua", "Cancella cronologia", "Apri", "Nessun elemento", "Salvato", "Scaricato", "Download non riuscito", "Microsoft WebView2 non è disponibile. Installa WebView2 Runtime.", "Apri la cartella Download", "Chiudi scheda", "Cerca", "Cerca nel Web o inserisci un indirizzo"],
		["ru"] = ["Новая вкладка", "Введите адрес или запрос", "Назад", "Вперёд", "Обновить", "Главная", "Добавить в закладки", "Удалить из закладок", "Закладки", "История", "Загрузки", "Поисковая система", "Язык", "Очистить историю", "Открыть", "Пока нет записей", "Сохранено", "Загружено", "Ошибка загрузки", "Microsoft WebView2 не найден. Установите WebView2 Runtime.", "Открыть папку загрузок", "Закрыть вкладку", "Поиск", "Искать в интернете или ввести адрес"]
	};
	/// <summary>
	/// Each entry pairs a code with its native display name, in menu order. Each code here has an
	/// entry in Text. A code added here without one would show English through Get's fallback.
	/// </summary>
	public static readonly (string Code, string Name)[] Languages =
	[
		("tr", "Türkçe"), ("az", "Azərbaycanca"), ("kk", "Қазақша"), ("ky", "Кыргызча"), ("uz", "O‘zbekcha"), ("tk", "Türkmençe"),
		("de", "Deutsch"),("en", "English"), ("fr", "Français"), ("it", "Italiano"), ("ru", "Русский")
	];

	/// <summary>
	/// Only the two-letter language part is compared, so de-AT and de-CH both give de, while es-ES
	/// gives en because Text has no es entry. The culture is read again on every access.
	/// </summary>
	public static string SystemLanguage =>
		Text.ContainsKey(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
			? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : "en";

	/// <summary>
	/// Unknown or empty codes fall back to English. A null code throws ArgumentNullException and an
	/// out-of-range key throws IndexOutOfRangeException. For example, Get("fr", 2) gives Retour and
	/// Get("es", 2) gives Back.
	/// </summary>
	public static string Get(string language, int key) =>
		(Text.GetValueOrDefault(language) ?? Text["en"])[key];
}
