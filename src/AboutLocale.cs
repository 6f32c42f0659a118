/*
 * Supplies the localized strings for the About view. There is one row per language code, and each
 * row's entries line up by index. Get picks a row by language and returns one entry by position.
 */
namespace BrinoLio;

internal static class AboutLocale
{
    private static readonly Dictionary<string, string[]> Text = new()
    {
        ["tr"] = ["PribeRo Browser Hakkında", "Güncellemeler denetleniyor…", "PribeRo Browser güncel", "Güncellemeler denetlenemedi", "Sürüm {0} (64 bit)", "PribeRo web sitesi", "Gizlilik politikası", "Kullanım koşulları", "Microsoft Edge WebView2 ile geliştirilmiştir", "© 2026 PribeRo"],
        ["az"] = ["PribeRo Browser haqqında", "Yeniləmələr yoxlanılır…", "PribeRo Browser yenidir", "Yeniləmələr yoxlanıla bilmədi", "Versiya {0} (64 bit)", "PribeRo veb saytı", "Məxfilik siyasəti", "İstifadə şərtləri", "Microsoft Edge WebView2 ilə hazırlanıb", "© 2026 PribeRo"],
        ["kk"] = ["PribeRo Browser туралы", "Жаңартулар тексерілуде…", "PribeRo Browser жаңартылған", "Жаңартулар тексерілмеді", "{0} нұсқасы (64 бит)", "PribeRo веб-сайты", "Құпиялық саясаты", "Пайдалану шарттары", "Microsoft Edge WebView2 негізінде жасалған", "© 2026 PribeRo"],
        ["ky"] = ["PribeRo Browser жөнүндө", "Жаңыртуулар текшерилүүдө…", "PribeRo Browser жаңыртылган", "Жаңыртуулар текшерилген жок", "{0} версиясы (64 бит)", "PribeRo веб-сайты", "Купуялык саясаты", "Колдонуу шарттары", "Microsoft Edge WebView2 менен жасалган", "© 2026 PribeRo"],
        ["uz"] = ["PribeRo Browser haqida", "Yangilanishlar tekshirilmoqda…", "PribeRo Browser yangilangan", "Yangilanishlarni tekshirib bo‘lmadi", "{0}-versiya (64 bit)", "PribeRo veb-sayti", "Maxfiylik siyosati", "Foydalanish shartlari", "Microsoft Edge WebView2 yordamida yaratilgan", "© 2026 PribeRo"],
        ["tk"] = ["PribeRo Browser barada", "Täzelenmeler barlanýar…", "PribeRo Browser täzelendi", "Täzelenmeleri barlap bolmady", "{0} wersiýa (64 bit)", "PribeRo web sahypasy", "Gizlinlik syýasaty", "Ulanyş şertleri", "Microsoft Edge WebView2 bilen döredildi", "© 2026 PribeRo"],
        ["de"] = ["Über PribeRo Browser", "Updates werden gesucht…", "PribeRo Browser ist auf dem neuesten Stand", "Updates konnten nicht geprüft werden", "Version {0} (64 Bit)", "PribeRo-Website", "Datenschutzerklärung", "Nutzungsbedingungen", "Basiert auf Microsoft Edge WebView2", "© 2026 PribeRo"],
        ["en"] = ["About PribeRo Browser", "Checking for updates…", "PribeRo Browser is up to date", "Could not check for updates", "Version {0} (64-bit)", "PribeRo website", "Privacy policy", "Terms of use", "Built with Microsoft Edge WebView2", "© 2026 PribeRo"],
        ["fr"] = ["À propos de PribeRo Browser", "Recherche de mises à jour…", "PribeRo Browser est à jour", "Impossible de rechercher des mises à jour", "Version {0} (64 bits)", "Site web PribeRo", "Politique de confidentialité", "Conditions d’utilisation", "Basé sur Microsoft Edge WebView2", "© 2026 PribeRo"],
        ["it"] = ["Informazioni su PribeRo Browser", "Ricerca aggiornamenti…", "PribeRo Browser è aggiornato", "Impossibile verificare gli aggiornamenti", "Versione {0} (64 bit)", "Sito web PribeRo", "Informativa sulla privacy", "Condizioni d’uso", "Basato su Microsoft Edge WebView2", "© 2026 PribeRo"],
        ["ru"] = ["О PribeRo Browser", "Проверка обновлений…", "PribeRo Browser обновлён", "Не удалось проверить обновления", "Версия {0} (64-разрядная)", "Сайт PribeRo", "Политика конфиденциальности", "Условия использования", "На основе Microsoft Edge WebView2", "© 2026 PribeRo"],
    };

    /// <summary>
    /// An unknown or differently cased language code falls back to the "en" row, because the lookup
    /// is an ordinal dictionary match. A null language throws from the dictionary lookup. A key
    /// outside 0 to 9 throws IndexOutOfRangeException. For example, Get("xx", 2) returns the
    /// English up-to-date text.
    /// </summary>
    public static string Get(string language, int key)
        => Text.GetValueOrDefault(language, Text["en"])[key];
}
