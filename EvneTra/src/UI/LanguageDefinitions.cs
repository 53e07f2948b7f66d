/*
 * Every text property calls T, and the compiler passes T the name of the calling property, so each
 * property's own identifier is its lookup key in the current language's strings. No value is kept
 * between reads. The resource manager is fetched from Unique again on each access. The HTML_
 * properties do the same lookup, then pass the string they get to Styles.LoadHtml and return what
 * that gives back.
 */
using System.Runtime.CompilerServices;
using CyneZo.Framework;
using CyneZo.Framework.Resource;

namespace EvneTra.UI
{
    /// <summary>
    /// The app's texts, each read by its own name from the current language of the table that
    /// Module.Init loads, so a change of RM.CurrentCulture shows on the next read. The HTML_ texts
    /// name embedded pages; their members return the page that Styles.LoadHtml reads.
    /// </summary>
    public static class LanguageDefinitions
    {
        public const string HtmlExt = ".html";

        /// <summary>
        /// Not stored in a field: each read of RM asks Unique again, so every text read uses
        /// whichever ResourceManager instance Unique holds at that moment.
        /// </summary>
        public static ResourceManager RM => Unique.GetInstance<ResourceManager>(false);

        /// <summary>
        /// [CallerMemberName] fills name with the calling member's identifier at compile time, so
        /// AppTitle's getter looks up "AppTitle" and ButtonSave's looks up "ButtonSave". The key is
        /// right only while T is called with no argument, because passing a string replaces it.
        /// What comes back for a key the current language lacks depends on GetString, not on this
        /// class.
        /// </summary>
        static string T([CallerMemberName] string name = null) => RM.CurrentLanguage.GetString(name);

        /// <summary>
        /// Renaming any property below also renames its key. The string table must hold an entry
        /// spelled exactly as the property, including mixed-language names and underscores such as
        /// Login_DRAVATRO and ViewLogin2_ErrorAll.
        /// </summary>
        public static string AppTitle => T();
        public static string AppTitleSubTitle => T();
        public static string ArchiveItemFormatString => T();
        public static string BtnWeiter => T();
        public static string ButtonAbout => T();
        public static string ButtonAboutUns => T();
        public static string ButtonBack => T();
        public static string ButtonCancel => T();
        public static string ButtonCrop => T();
        public static string ButtonEdit => T();
        public static string ButtonFAQ => T();
        public static string ButtonHelp => T();
        public static string ButtonLegalInfo => T();
        public static string ButtonOutbox => T();
        public static string ButtonPrivacy => T();
        public static string ButtonProfile => T();
        public static string ButtonRemove => T();
        public static string ButtonSave => T();
        public static string ButtonSelectionConfirmed => T();
        public static string ButtonSendLater => T();
        public static string ButtonSendTryAgain => T();
        public static string ButtonSenden => T();
        public static string ButtonSent => T();
        public static string ButtonStartNow => T();
        public static string CaptureCenter => T();
        public static string CaptureFinish => T();
        public static string CaptureFinishM => T();
        public static string ChangeDocType => T();
        public static string Datenabgleich => T();
        public static string DocTypMap => T();
        public static string DocTypeAU => T();
        public static string DocTypeIM => T();
        public static string ExitDialog => T();
        public static string Handynummer => T();
        public static string Login2EMailAdresse => T();
        public static string Login2Nachname => T();
        public static string Login2Optional => T();
        public static string Login2Titel => T();
        public static string Login2Vorname => T();
        public static string LoginDialogHandyNummer => T();
        public static string LoginDialogHandyNummer2 => T();
        public static string LoginDialogVerifyVersicherungsNummer => T();
        public static string LoginDialogVerifyVersicherungsNummerAchtung => T();
        public static string LoginInfo => T();
        public static string Login_DRAVATRO => T();
        public static string Login_Privacy => T();
        public static string NewCapture => T();
        public static string NewCrop => T();
        public static string NotInsured1 => T();
        public static string OutboxItemFormatString => T();
        public static string ProfileNoNetDialog => T();
        public static string RegTryError1 => T();
        public static string RegTryError2 => T();
        public static string RegTryMsg1 => T();
        public static string RegTryMsg2 => T();
        public static string RestartAfterSetup => T();
        public static string SelectDocType => T();
        public static string Setup => T();
        public static string StartLogin => T();
        public static string SuccessRegistrierung => T();
        public static string TxtAbout => T();
        public static string TxtAdjustImage => T();
        public static string TxtHomeAlertWarteschlange => T();
        public static string TxtNetError => T();
        public static string TxtNo => T();
        public static string TxtQuestionAdjustImage => T();
        public static string TxtStartPhoto => T();
        public static string TxtVersenden => T();
        public static string TxtYes => T();
        public static string UnsupportedAndroid => T();
        public static string UnsupportedIOS => T();
        public static string VerbindungNichtMoeglich => T();
        public static string Versichertennummer => T();
        public static string ViewLogin2_ErrorAll => T();
        public static string ViewLogin2_ErrorContact => T();
        public static string ViewLogin2_ErrorPrivacy => T();
        public static string WelcomeAppService => T();
        public static string WelcomeInfo => T();
        public static string WelcomeInternetverbindung => T();
        public static string WelcomeNeed => T();
        public static string WelcomeVerischertennummer => T();

        /// <summary>
        /// T still receives the full property name, so HTML_FAQ looks up the key "HTML_FAQ" and
        /// Styles.LoadHtml gets the translated string for it. The page is loaded again on every
        /// read, since nothing here caches it.
        /// </summary>
        public static string HTML_AboutIS => Styles.LoadHtml(T());
        public static string HTML_AGB => Styles.LoadHtml(T());
        public static string HTML_ASS => Styles.LoadHtml(T());
        public static string HTML_FAQ => Styles.LoadHtml(T());
        public static string HTML_LegalInfo => Styles.LoadHtml(T());
        public static string HTML_Privacy => Styles.LoadHtml(T());
    }
}
