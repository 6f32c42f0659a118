/*
 * Supplies localized download-status texts. Get looks up the language code, falls back to English
 * for unknown codes, and returns the string at the given position.
 */
namespace BrinoLio;

static class DownloadLocale
{
	/// <summary>
	/// Each array keeps the same order, so a key means the same text in every language. Position 7
	/// is a format string whose {0} sits in different places, first in Russian, so callers must
	/// format it rather than append to it.
	/// </summary>
	private static readonly Dictionary<string, string[]> Text = new()
	{
		["tr"] = ["İndiriliyor", "Tamamlandı", "İndirme kesildi", "Dosyayı aç", "Klasörde göster", "İndirmeyi iptal et", "İptal edildi", "{0} kaldı"],
		["az"] = ["Endirilir", "Tamamlandı", "Endirmə dayandı", "Faylı aç", "Qovluqda göstər", "Endirməni ləğv et", "Ləğv edildi", "{0} qalıb"],
		["kk"] = ["Жүктелуде", "Аяқталды", "Жүктеу үзілді", "Файлды ашу", "Қалтада көрсету", "Жүктеуді болдырмау", "Болдырылмады", "{0} қалды"],
		["ky"] = ["Жүктөлүүдө", "Аяктады", "Жүктөө үзүлдү", "Файлды ачуу", "Папкадан көрсөтүү", "Жүктөөнү жокко чыгаруу", "Жокко чыгарылды", "{0} калды"],
		["uz"] = ["Yuklanmoqda","Tugallandi","Yuklash uzildi","Faylni ochish","Jildda ko‘rsatish","Yuklashni bekor qilish","Bekor qilindi","{0} qoldi"],
		["tk"] = ["Ýüklenýär","Tamamlandy","Ýükleme kesildi","Faýly aç","Bukjada görkez","Ýüklemäni ýatyr","Ýatyryldy","{0} galdy"],
		["de"] = ["Wird heruntergeladen", "Fertig", "Download unterbrochen", "Datei öffnen", "Im Ordner anzeigen", "Download abbrechen", "Abgebrochen", "{0} verbleibend"],
		["en"] = ["Downloading", "Complete", "Download interrupted", "Open file", "Show in folder", "Cancel download", "Canceled", "{0} remaining"],
		["fr"] = ["Téléchargement en cours", "Terminé", "Téléchargement interrompu", "Ouvrir le fichier", "Afficher dans le dossier", "Annuler le téléchargement", "Annulé", "{0} restantes"],
		["it"] = ["Download in corso", "Completato", "Download interrotto", "Apri file", "Mostra nella cartella", "Annulla download", "Annullato", "{0} rimanenti"],
		["ru"] = ["Загрузка", "Завершено", "Загрузка прервана", "Открыть файл", "Показать в папке", "Отменить загрузку", "Отменено", "Осталось {0}"]
	};
	/// <summary>
	/// A key outside the array throws IndexOutOfRangeException, and a null language throws
	/// ArgumentNullException from the dictionary lookup.
	/// </summary>
	public static string Get(string language, int key) =>
		(Text.GetValueOrDefault(language) ?? Text["en"])[key];
}
