/*
 * Looks up the localized strings for the password features by language code and by PasswordText
 * member. Each language maps to one array of strings, and PasswordText is cast to int to index it,
 * so every array must list its strings in the same order as the enum's values. The static
 * constructor checks the table once, when the class is first used, before any lookup runs. Get
 * then serves the requested language, or English when the code is unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrinoLio;

/// <summary>
/// Stateless apart from the read-only table. Callers pass a language code and a PasswordText
/// member; nothing here caches per-language state or depends on call order beyond the one-time
/// validation.
/// </summary>
internal static class PasswordLocale
{
    /// <summary>
    /// Arrays are parallel: position N holds the same message in every language, for example index
    /// 10 is "Save" in "en", "Speichern" in "de" and "Сохранить" in "ru". Adding a PasswordText
    /// member means appending a string at the matching position in every array here. Otherwise the
    /// length check in the static constructor fails.
    /// </summary>
    private static readonly Dictionary<string, string[]> Copy = new()
    {
        ["tr"] = ["Şifre yöneticisi", "Kayıtlar bu cihazda Windows hesabınızla şifrelenir.", "Site veya kullanıcı adı ara", "Şifre ekle", "Düzenle", "Sil", "Kayıt bulunamadı.", "HTTPS site adresi", "Kullanıcı adı veya e-posta", "Şifre", "Kaydet", "İptal", "Geçerli bir HTTPS adresi ve şifre girin.", "Bu site ve kullanıcı adı zaten kayıtlı.", "Bu şifre kaydı silinsin mi?", "Şifre kasasına erişilemedi.", "Mevcut şifreyi korumak için boş bırakın.", "Şifreyi doldur", "Bu site için kayıtlı şifre yok.", "Bu sayfada doldurulabilecek güvenli bir giriş formu bulunamadı.", "Şifre kaydedilsin mi?", "Kayıtlı şifre güncellensin mi?", "Şimdi değil", "Bu siteye otomatik giriş yap", "Şifreyi göster", "Şifreyi gizle"],
        ["de"] = ["Passwortmanager", "Einträge werden auf diesem Gerät mit Ihrem Windows-Konto verschlüsselt.", "Website oder Benutzername suchen", "Passwort hinzufügen", "Bearbeiten", "Löschen", "Keine Einträge gefunden.", "HTTPS-Adresse der Website", "Benutzername oder E-Mail", "Passwort", "Speichern", "Abbrechen", "Geben Sie eine gültige HTTPS-Adresse und ein Passwort ein.", "Diese Website und dieser Benutzername sind bereits gespeichert.", "Diesen Passworteintrag löschen?", "Der Passwortspeicher konnte nicht geöffnet werden.", "Leer lassen, um das aktuelle Passwort zu behalten.", "Passwort ausfüllen", "Für diese Website ist kein Passwort gespeichert.", "Auf dieser Seite wurde kein geeignetes sicheres Anmeldeformular gefunden.", "Passwort speichern?", "Gespeichertes Passwort aktualisieren?", "Jetzt nicht", "Automatisch bei dieser Website anmelden", "Passwort anzeigen", "Passwort ausblenden"],
        ["en"] = ["Password manager", "Entries are encrypted on this device using your Windows account.", "Search sites or usernames", "Add password", "Edit", "Delete", "No entries found.", "HTTPS website address", "Username or email", "Password", "Save", "Cancel", "Enter a valid HTTPS address and a password.", "This site and username are already saved.", "Delete this saved password?", "The password vault could not be accessed.", "Leave blank to keep the current password.", "Fill password", "No password is saved for this site.", "No eligible secure sign-in form was found on this page.", "Save password?", "Update saved password?", "Not now", "Sign in to this site automatically", "Show password", "Hide password"],
        ["az"] = ["Şifrə meneceri", "Qeydlər bu cihazda Windows hesabınızla şifrələnir.", "Sayt və ya istifadəçi adı axtar", "Şifrə əlavə et", "Redaktə et", "Sil", "Qeyd tapılmadı.", "Saytın HTTPS ünvanı", "İstifadəçi adı və ya e-poçt", "Şifrə", "Yadda saxla", "Ləğv et", "Etibarlı HTTPS ünvanı və şifrə daxil edin.", "Bu sayt və istifadəçi adı artıq yadda saxlanılıb.", "Bu şifrə qeydi silinsin?", "Şifrə anbarına giriş mümkün olmadı.", "Cari şifrəni saxlamaq üçün boş buraxın.", "Şifrəni doldur", "Bu sayt üçün şifrə saxlanmayıb.", "Bu səhifədə doldurula bilən təhlükəsiz giriş forması tapılmadı.", "Şifrə yadda saxlanılsın?", "Saxlanmış şifrə yenilənsin?", "İndi yox", "Bu sayta avtomatik daxil ol", "Şifrəni göstər", "Şifrəni gizlət"],
        ["kk"] = ["Құпиясөздер менеджері", "Жазбалар осы құрылғыда Windows тіркелгіңіз арқылы шифрланады.", "Сайтты немесе пайдаланушы атын іздеу", "Құпиясөз қосу", "Өңдеу", "Жою", "Жазбалар табылмады.", "Сайттың HTTPS мекенжайы", "Пайдаланушы аты немесе электрондық пошта", "Құпиясөз", "Сақтау", "Бас тарту", "Жарамды HTTPS мекенжайы мен құпиясөзді енгізіңіз.", "Бұл сайт пен пайдаланушы аты сақталған.", "Осы сақталған құпиясөзді жою керек пе?", "Құпиясөздер қоймасына кіру мүмкін болмады.", "Ағымдағы құпиясөзді сақтау үшін бос қалдырыңыз.", "Құпиясөзді толтыру", "Бұл сайтқа құпиясөз сақталмаған.", "Бұл бетте толтыруға болатын қауіпсіз кіру пішіні табылмады.", "Құпиясөз сақталсын ба?", "Сақталған құпиясөз жаңартылсын ба?", "Қазір емес", "Бұл сайтқа автоматты түрде кіру", "Құпиясөзді көрсету", "Құпиясөзді жасыру"],
        ["ky"] = ["Сырсөздөрдү башкаргыч", "Жазуулар бул түзмөктө Windows каттоо эсебиңиз аркылуу шифрленет.", "Сайтты же колдонуучунун атын издөө", "Сырсөз кошуу", "Түзөтүү", "Өчүрүү", "Жазуулар табылган жок.", "Сайттын HTTPS дареги", "Колдонуучунун аты же электрондук почта", "Сырсөз", "Сактоо", "Жокко чыгаруу", "Жарактуу HTTPS дарегин жана сырсөздү киргизиңиз.", "Бул сайт жана колдонуучунун аты мурда сакталган.", "Бул сакталган сырсөз өчүрүлсүнбү?", "Сырсөз сактагычын ачуу мүмкүн болгон жок.", "Учурдагы сырсөздү сактоо үчүн талааны бош калтырыңыз.", "Сырсөздү толтуруу", "Бул сайт үчүн сырсөз сакталган эмес.", "Бул баракта толтурууга ылайыктуу коопсуз кирүү формасы табылган жок.", "Сырсөз сакталсынбы?", "Сакталган сырсөз жаңыртылсынбы?", "Азыр эмес", "Бул сайтка автоматтык түрдө кирүү", "Сырсөздү көрсөтүү", "Сырсөздү жашыруу"],
        ["uz"] = ["Parol menejeri", "Yozuvlar shu qurilmada Windows hisobingiz orqali shifrlanadi.", "Sayt yoki foydalanuvchi nomini qidirish", "Parol qo‘shish", "Tahrirlash", "O‘chirish", "Yozuv topilmadi.", "Saytning HTTPS manzili", "Foydalanuvchi nomi yoki elektron pochta", "Parol", "Saqlash", "Bekor qilish", "Yaroqli HTTPS manzili va parolni kiriting.", "Bu sayt va foydalanuvchi nomi allaqachon saqlangan.", "Bu saqlangan parol o‘chirilsinmi?", "Parollar omborini ochib bo‘lmadi.", "Joriy parolni saqlab qolish uchun bo‘sh qoldiring.", "Parolni to‘ldirish", "Bu sayt uchun parol saqlanmagan.", "Bu sahifada to‘ldirish mumkin bo‘lgan xavfsiz kirish shakli topilmadi.", "Parol saqlansinmi?", "Saqlangan parol yangilansinmi?", "Hozir emas", "Bu saytga avtomatik kirish", "Parolni ko‘rsatish", "Parolni yashirish"],
        ["tk"] = ["Parol dolandyryjysy", "Ýazgylar bu enjamda Windows hasabyňyz arkaly şifrlenýär.", "Saýt ýa-da ulanyjy adyny gözle", "Parol goş", "Üýtget", "Poz", "Ýazgy tapylmady.", "Saýtyň HTTPS salgysy", "Ulanyjy ady ýa-da e-poçta", "Parol", "Ýatda sakla", "Ýatyr", "Dogry HTTPS salgysyny we paroly giriziň.", "Bu saýt we ulanyjy ady eýýäm saklanan.", "Bu saklanan paroly pozmalymy?", "Parollaryň ammaryny açyp bolmady.", "Häzirki paroly saklamak üçin boş goýuň.", "Paroly doldur", "Bu saýt üçin parol saklanmady.", "Bu sahypada doldurmak üçin howpsuz giriş formasy tapylmady.", "Parol ýatda saklansynmy?", "Saklanan parol täzelensinmi?", "Häzir däl", "Bu saýta awtomatik gir", "Paroly görkez", "Paroly gizle"],
        ["fr"] = ["Gestionnaire de mots de passe", "Les entrées sont chiffrées sur cet appareil à l’aide de votre compte Windows.", "Rechercher un site ou un identifiant", "Ajouter un mot de passe", "Modifier", "Supprimer", "Aucune entrée trouvée.", "Adresse HTTPS du site", "Nom d’utilisateur ou e-mail", "Mot de passe", "Enregistrer", "Annuler", "Saisissez une adresse HTTPS valide et un mot de passe.", "Ce site et cet identifiant sont déjà enregistrés.", "Supprimer ce mot de passe enregistré ?", "Impossible d’accéder au coffre de mots de passe.", "Laissez le champ vide pour conserver le mot de passe actuel.", "Remplir le mot de passe", "Aucun mot de passe enregistré pour ce site.", "Aucun formulaire de connexion sécurisé et compatible n’a été trouvé sur cette page.", "Enregistrer le mot de passe ?", "Mettre à jour le mot de passe enregistré ?", "Pas maintenant", "Me connecter automatiquement à ce site", "Afficher le mot de passe", "Masquer le mot de passe"],
        ["it"] = ["Gestore delle password", "Le voci vengono crittografate su questo dispositivo con il tuo account Windows.", "Cerca siti o nomi utente", "Aggiungi password", "Modifica", "Elimina", "Nessuna voce trovata.", "Indirizzo HTTPS del sito", "Nome utente o email", "Password", "Salva", "Annulla", "Inserisci un indirizzo HTTPS valido e una password.", "Il sito e il nome utente sono già salvati.", "Eliminare questa password salvata?", "Impossibile accedere all’archivio delle password.", "Lascia vuoto per mantenere la password attuale.", "Compila password", "Nessuna password salvata per questo sito.", "Nessun modulo di accesso sicuro compatibile trovato in questa pagina.", "Salvare la password?", "Aggiornare la password salvata?", "Non ora", "Accedi automaticamente a questo sito", "Mostra password", "Nascondi password"],
        ["ru"] = ["Менеджер паролей", "Записи шифруются на этом устройстве с помощью вашей учётной записи Windows.", "Поиск сайтов или имён пользователей", "Добавить пароль", "Изменить", "Удалить", "Записи не найдены.", "HTTPS-адрес сайта", "Имя пользователя или электронная почта", "Пароль", "Сохранить", "Отмена", "Введите действительный HTTPS-адрес и пароль.", "Этот сайт и имя пользователя уже сохранены.", "Удалить этот сохранённый пароль?", "Не удалось открыть хранилище паролей.", "Оставьте поле пустым, чтобы сохранить текущий пароль.", "Заполнить пароль", "Для этого сайта нет сохранённого пароля.", "На странице не найдена подходящая безопасная форма входа.", "Сохранить пароль?", "Обновить сохранённый пароль?", "Не сейчас", "Входить на этот сайт автоматически", "Показать пароль", "Скрыть пароль"]
    };

    /// <summary>
    /// Runs once, before the first call to Get. An exception thrown here surfaces to callers
    /// wrapped in a TypeInitializationException. After that, every later use of PasswordLocale
    /// fails for the rest of the process, so a gap in the table stops the program at first use
    /// instead of showing a wrong or blank label.
    /// </summary>
    static PasswordLocale()
    {
        // Fails when any language listed in Locale.Languages has no entry, has an array whose
        // length differs from the number of PasswordText members, or contains a null, empty or
        // whitespace-only string. Keys present here but absent from Locale.Languages are not
        // checked by this test.
        if (Locale.Languages.Any(language =>
            !Copy.TryGetValue(language.Code, out var values) ||
            values.Length != System.Enum.GetValues<PasswordText>().Length ||
            values.Any(string.IsNullOrWhiteSpace)))
            throw new System.InvalidOperationException();
    }

    /// <summary>
    /// GetValueOrDefault returns null for an unknown or missing code, so the lookup falls back to
    /// the "en" array. Get("xx", t) therefore returns the English text, while Get("de", t) for the
    /// member at index 10 returns "Speichern". Index bounds are only guaranteed by the
    /// constructor's length check, which assumes the enum's values run from zero without gaps.
    /// </summary>
    internal static string Get(string language, PasswordText text) =>
        (Copy.GetValueOrDefault(language) ?? Copy["en"])[(int)text];
}
