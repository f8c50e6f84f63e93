/*
 * Picks the UI language at application startup, then opens the main window. Startup fills the
 * shared supported-code list and reads a saved code from the ini file. When no code is saved, it
 * derives one from the current UI culture and remaps unsupported codes through a fallback switch.
 * The result is written back to the ini, stored in the shared settings and passed to the language
 * manager before the window is created. A failure while resolving the code falls back to English,
 * and any other failure is logged and no window is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using TelroLia.Manager;
using TelroLia.Managers;
using TelroLia.Utils;

namespace TelroLia
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Log tag made from the shared prefix plus this class name, and passed to every log call
        /// in this class.
        /// </summary>
        private string TAG = GlobalVariable.TAG + nameof(App);

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                ConstructLanguageSupportList();

                // Get language
                string langCode = string.Empty;
                try
                {
                    langCode = GlobalVariable.DashIni.IniReadStringValue(
                        "Language",
                        "Code",
                        ""
                    );

                    // Holds the culture's language part. It stays empty when the code came from
                    // the ini, so an unsupported saved code always ends up as en through the
                    // default or the ua branch.
                    string tmpLangCode = string.Empty;

                    // If config is empty, get language code by regional settings
                    if (langCode.Length == 0)
                    {
                        string cultureName = CultureInfo.CurrentUICulture.Name;
                        // The region part is tried first because most supported codes are region
                        // style. For example, a ja-JP culture gives jp and zh-TW gives tw, while
                        // the language part is kept for the fallback switch.
                        langCode = cultureName.Split('-')[1].ToLower();
                        tmpLangCode = cultureName.Split('-')[0].ToLower();
                    }

                    // If not supported, replace as english
                    if (!GlobalVariable.LanguageSupport.Contains(langCode))
                    {
                        // Maps an unsupported region to a supported language by the culture's
                        // language part. For example, fr-CA gives region ca with language fr, so
                        // ca becomes fr, while en-US gives us, which falls through to the default
                        // en.
                        switch (langCode)
                        {
                            case "ch" when tmpLangCode == "de":
                                langCode = "de";
                                break;

                            case "be" when tmpLangCode == "fr":
                            case "ca" when tmpLangCode == "fr":
                            case "ch" when tmpLangCode == "fr":
                                langCode = "fr";
                                break;

                            case "ch" when tmpLangCode == "it":
                                langCode = "it";
                                break;

                            case "be" when tmpLangCode == "nl":
                                langCode = "nl";
                                break;

                            // Ukraine maps by language: uk-UA becomes the ua-ua code, ru-UA
                            // becomes ru, and anything else becomes English.
                            case "ua":
                                if (tmpLangCode == "ru")
                                {
                                    langCode = "ru";
                                }
                                else if (tmpLangCode == "uk")
                                {
                                    langCode = "ua-ua";
                                }
                                else
                                {
                                    langCode = "en";
                                }

                                break;

                            default:
                                langCode = "en";
                                break;
                        }
                    }

                    // Storing the resolved code lets later startups read it directly and skip
                    // culture detection.
                    GlobalVariable.DashIni.IniWriteValue("Language", "Code", langCode);
                }
                catch (Exception exp)
                {
                    // Any exception from the ini access or the culture parsing lands here, and
                    // startup continues in English with the details logged.
                    langCode = "en";
                    LogManager.Log(TAG, $"Use default code: {langCode}");
                    LogManager.Log(
                        TAG,
                        $"HResult: 0x{exp.HResult:X8}, Message: {exp.Message}"
                    );
                    LogManager.Log(TAG, "StackTrace: " + exp.StackTrace);
                }

                // Display names map to codes, and English maps to global rather than en. Keys must
                // be unique, since Dictionary.Add throws on a duplicate.
                ConstructLanguageMapping();

                GlobalVariable.CurrentLanguageCode = langCode;
                GlobalVariable.LanguageMgr.ChangeCulture(GlobalVariable.CurrentLanguageCode);

                App.Current.MainWindow = new MainWindow();

                App.Current.MainWindow.Show();
            }
            catch (Exception exp)
            {
                // Because Show is the last step in the try, any failure before it leaves the
                // application without a main window.
                LogManager.Log(
                    TAG,
                    "-- Exception --, Message : " + exp.Message + ", StackTrace : " + exp.StackTrace
                );
            }
        }

        private void ConstructLanguageSupportList()
        {
            GlobalVariable.LanguageSupport.Add("en");
            GlobalVariable.LanguageSupport.Add("tw");
            GlobalVariable.LanguageSupport.Add("cn");
            GlobalVariable.LanguageSupport.Add("nl");
            GlobalVariable.LanguageSupport.Add("fr");
            GlobalVariable.LanguageSupport.Add("de");
            GlobalVariable.LanguageSupport.Add("id");
            GlobalVariable.LanguageSupport.Add("it");
            GlobalVariable.LanguageSupport.Add("jp");
            GlobalVariable.LanguageSupport.Add("kr");
            GlobalVariable.LanguageSupport.Add("pl");
            GlobalVariable.LanguageSupport.Add("ro");
            GlobalVariable.LanguageSupport.Add("ru");
            GlobalVariable.LanguageSupport.Add("es");
            GlobalVariable.LanguageSupport.Add("se");
            GlobalVariable.LanguageSupport.Add("th");
            GlobalVariable.LanguageSupport.Add("tr");
            // ua-ua is not a two-letter region code, so it is reached only through the ua
            // remapping or a saved ini value.
            GlobalVariable.LanguageSupport.Add("ua-ua");
            GlobalVariable.LanguageSupport.Add("vn");
        }

        private void ConstructLanguageMapping()
        {
            GlobalVariable.LanguageMapping.Add("English", "global");
            GlobalVariable.LanguageMapping.Add("繁體中文", "tw");
            GlobalVariable.LanguageMapping.Add("简体中文", "cn");
            GlobalVariable.LanguageMapping.Add("Nederlands", "nl");
            GlobalVariable.LanguageMapping.Add("français", "fr");
            GlobalVariable.LanguageMapping.Add("Deutsch", "de");
            GlobalVariable.LanguageMapping.Add("Bahasa Indonesia", "id");
            GlobalVariable.LanguageMapping.Add("Italiano", "it");
            GlobalVariable.LanguageMapping.Add("日本語", "jp");
            GlobalVariable.LanguageMapping.Add("한국어", "kr");
            GlobalVariable.LanguageMapping.Add("Polski", "pl");
            GlobalVariable.LanguageMapping.Add("română", "ro");
            GlobalVariable.LanguageMapping.Add("Русский", "ru");
            GlobalVariable.LanguageMapping.Add("Español", "es");
            GlobalVariable.LanguageMapping.Add("Svenska", "se");
            GlobalVariable.LanguageMapping.Add("ไทย", "th");
            GlobalVariable.LanguageMapping.Add("Türkçe", "tr");
            GlobalVariable.LanguageMapping.Add("Українська", "ua-ua");
            GlobalVariable.LanguageMapping.Add("Tiếng-Việt", "vn");
        }
    }
}
