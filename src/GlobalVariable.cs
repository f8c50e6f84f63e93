/*
 * Holds process-wide settings as static members: the paths for logs and the ini file, the ini
 * accessor, the theme, the language lists filled at startup, and the current and previous language
 * codes. Setting CurrentLanguageCode keeps the code it replaces, so the earlier value stays
 * readable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TelroLia.Manager;
using TelroLia.Managers;
using TelroLia.Utils;

namespace TelroLia
{
    public class GlobalVariable
    {
        /// <summary>
        /// Log tag prefix; classes append their own name, giving e.g. "TelroLia.App".
        /// </summary>
        public static string TAG = "TelroLia.";

        /// <summary>
        /// Log file prefix: logs are named PageName_yyyyMMdd.log.
        /// </summary>
        public static string PageName = "MuseTreeInstaller";

        public static readonly String LocalDataPath = Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData
        );
        /// <summary>
        /// Starts with a backslash because it is joined to the folder paths by plain string
        /// concatenation.
        /// </summary>
        public static readonly String DataSubFolder = "\\BRIVERIA\\MuseTree";
        public static readonly String LogFolderPath = LocalDataPath + DataSubFolder;

        public static readonly String LocalAppDataPath = Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData
        );

        public static readonly String DashIniName = "\\BriveriaMuseTree.ini";

        /// <summary>
        /// Static field initializers run in declaration order, so the path fields used here must
        /// stay above this line. If they were moved below, they would still be null and drop out of
        /// the path.
        /// </summary>
        public static IniControl DashIni = new IniControl(
            LocalAppDataPath + DataSubFolder + DashIniName
        );

        public static int DisplayTheme = Utils.DisplayTheme.Dark;

        /// <summary>
        /// Both language collections stay empty until application startup fills them.
        /// </summary>
        public static List<string> LanguageSupport = new List<string>();

        public static Dictionary<string, string> LanguageMapping = new Dictionary<string, string>();

        public static readonly CultureInfo EngCulture = CultureInfo.CreateSpecificCulture("en-US");

        public static string PreviousLanguageCode = "";

        /// <summary>
        /// Starts as global, the same value the English entry uses in the language mapping.
        /// </summary>
        private static string currentLanguageCode = "global";
        public static string CurrentLanguageCode
        {
            get { return currentLanguageCode; }
            set
            {
                // An empty or unchanged value is ignored, so PreviousLanguageCode changes only on
                // a real switch.
                if (currentLanguageCode != value && value.Length != 0)
                {
                    LogManager.Log(
                        TAG,
                        "CurrentLanguageCode set = " + value,
                        nameof(CurrentLanguageCode)
                    );
                    PreviousLanguageCode = currentLanguageCode;
                    currentLanguageCode = value;
                }
            }
        }

        public static LanguageManager LanguageMgr = LanguageManager.Instance;

        public static EventHandler ThemeChange;
    }
}
