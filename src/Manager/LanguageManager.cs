/*
 * Switches the application's UI language at runtime and looks up localized strings from whichever
 * language is active. ChangeCulture maps a culture code to a XAML resource dictionary, merges it
 * into the application resources in place of the one it merged last, and remembers it. GetString
 * then reads keys from that remembered dictionary, so ChangeCulture must run at least once before
 * lookups return anything. Every failure is logged and turned into an empty string or a no-op
 * rather than thrown.
 */
using TelroLia.Managers;
using System;
using System.Windows;
namespace TelroLia.Manager
{
    public class LanguageManager
    {
        /// <summary>
        /// Log prefix: the shared global tag followed by this class name.
        /// </summary>
        private static readonly String TAG = GlobalVariable.TAG + nameof(LanguageManager);

        /// <summary>
        /// The dictionary this instance last merged into App.Current.Resources; null until
        /// ChangeCulture succeeds, and the only one it will later remove.
        /// </summary>
        private ResourceDictionary _currentDictionary;
        private static LanguageManager _Instance;
        /// <summary>
        /// Created lazily on first access; instances made through the public constructor keep their
        /// own separate _currentDictionary.
        /// </summary>
        public static LanguageManager Instance => _Instance ?? (_Instance = new LanguageManager());

        public LanguageManager() { }

        /// <summary>
        /// Returns the value for langKey from the active language dictionary, or string.Empty when
        /// no language is set, the key is absent, or the lookup throws.
        /// </summary>
        public String GetString(String langKey)
        {
            try
            {
                if (_currentDictionary == null)
                {
                    LogManager.Log(TAG, "Language not set. Call SetLanguage first.");
                    return string.Empty;
                }
                if (_currentDictionary.Contains(langKey))
                {
                    // A value stored under the key that is not a string comes back as null here,
                    // not as string.Empty.
                    return _currentDictionary[langKey] as string;
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + @", StackTrace : " + e.StackTrace);
            }
            // Reached both when the key is missing and after a caught exception, so an exception
            // logs two lines.
            LogManager.Log(TAG, "The key '" + langKey + "' was not found in the current resource dictionary.");
            return string.Empty;
        }

        /// <summary>
        /// Loads the dictionary for a culture code and makes it the active language, replacing the
        /// previously merged one.
        /// </summary>
        public void ChangeCulture(String culture)
        {
            try
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                // Matching is exact and case-sensitive, so "pt-br" or "EN" fall to the default
                // branch.
                switch (culture)
                {
                    case "en":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/en.xaml");
                        break;
                    case "tw":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/tw.xaml");
                        break;
                    case "cn":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/cn.xaml");
                        break;
                    case "ar":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/ar.xaml");
                        break;
                    case "cs":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/cs.xaml");
                        break;
                    case "da":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/da.xaml");
                        break;
                    case "nl":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/nl.xaml");
                        break;
                    case "fi":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/fi.xaml");
                        break;
                    case "fr":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/fr.xaml");
                        break;
                    case "de":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/de.xaml");
                        break;
                    case "he":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/he.xaml");
                        break;
                    case "hu":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/hu.xaml");
                        break;
                    case "id":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/id.xaml");
                        break;
                    case "it":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/it.xaml");
                        break;
                    case "jp":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/jp.xaml");
                        break;
                    case "kr":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/kr.xaml");
                        break;
                    case "no":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/no.xaml");
                        break;
                    case "pl":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/pl.xaml");
                        break;
                    case "pt-BR":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/pt-BR.xaml");
                        break;
                    case "pt-PT":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/pt-PT.xaml");
                        break;
                    case "ro":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/ro.xaml");
                        break;
                    case "ru":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/ru.xaml");
                        break;
                    case "sk":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/sk.xaml");
                        break;
                    case "es":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/es.xaml");
                        break;
                    case "se":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/se.xaml");
                        break;
                    case "th":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/th.xaml");
                        break;
                    case "tr":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/tr.xaml");
                        break;
                    case "ua-ua":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/ua-ua.xaml");
                        break;
                    case "vn":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/vn.xaml");
                        break;
                    case "el":
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/el.xaml");
                        break;
                    // Unknown codes load English; for example "zh" and "EN" both end up with
                    // en.xaml.
                    default:
                        dictionary.Source = new Uri("pack://application:,,,/Resources/Language/en.xaml");
                        break;
                }

                // Assigning Source above loads the XAML before anything is removed, so if that
                // load throws, the old language stays merged and active.
                if (_currentDictionary != null)
                {
                    App.Current.Resources.MergedDictionaries.Remove(_currentDictionary);
                }
                // The new dictionary goes to the end of the merged list, where its keys take
                // precedence over same-named keys in dictionaries merged earlier.
                App.Current.Resources.MergedDictionaries.Add(dictionary);
                // Updated only after the add succeeds, so GetString and the next ChangeCulture
                // always refer to the dictionary actually merged.
                _currentDictionary = dictionary;

            }
            catch (Exception e)
            {
                // On failure neither the merged dictionaries nor _currentDictionary change unless
                // the removal or add itself threw.
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + @", StackTrace : " + e.StackTrace);
            }
        }
    }
}
