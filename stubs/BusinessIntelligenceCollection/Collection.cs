// Stand-in for the maker's BI client: the types the installer names, and a tracking manager that
// stores events in BI.bidb of its data folder. There is no collection server: an upload takes the
// stored events out of the file and reports how many it took.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace BusinessIntelligenceCollection.Collection
{
    public enum TrackingManagerID { Service }

    public enum ConfigType { Language }

    public enum BI_BEHAVIOR { InfoLog }

    /// <summary>The installer only casts its subject numbers to this type.</summary>
    public enum BI_SUBJECTS { }

    /// <summary>The installer only casts its page numbers to this type.</summary>
    public enum BI_PAGES { }

    public class BITrackingManager
    {
        private const string BIDB_FILE_NAME = "BI.bidb";
        private readonly object _fileLock = new object();
        private string _trackId;
        private string _devSN;
        private string _appVersion;
        private string _osVersion;
        private string _language;
        private string _userGeo;
        private string _dataFolder;

        public bool IsConfig { get; private set; }

        /// <summary>1 world wide, 2 China.</summary>
        public int BIServer { get; set; }

        public bool Init(string trackId, string devSN, string callerAppVersion, string callerServiceVersion,
            string osVersion, string currentUiLanguage, string dataFolder, int biServer, string userGeo,
            int timeZone, bool isAutoTimeZone, bool isDebug, int reserved)
        {
            _trackId = trackId;
            _devSN = devSN;
            _appVersion = callerAppVersion;
            _osVersion = osVersion;
            _language = currentUiLanguage;
            _userGeo = userGeo;
            _dataFolder = dataFolder;
            BIServer = biServer;
            IsConfig = true;
            return true;
        }

        /// <summary>Web posts go to a collection server, which this stand-in does not have.</summary>
        public bool InitWebPost(string randomUUID, string deviceModel, int productType, DateTime manufacturingDate,
            string callerAppName, string reserved, int reservedNumber)
        {
            return false;
        }

        public void UnInitWebPost()
        {
        }

        /// <summary>Would send at once; there is no server to reach, so it reports false.</summary>
        public Task<bool> BISendEventCombo(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count, int ecid)
        {
            return Task.FromResult(false);
        }

        /// <summary>Stores the event as one line of BI.bidb in the data folder given to Init.</summary>
        public Task<bool> BISendEventNoWaitCombo(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count, int ecid)
        {
            if (!IsConfig)
            {
                return Task.FromResult(false);
            }

            string line = JsonSerializer.Serialize(new
            {
                time = DateTime.UtcNow.ToString("o"),
                trackId = _trackId,
                devSN = _devSN,
                appVersion = _appVersion,
                osVersion = _osVersion,
                language = BusinessIntelligenceWin32Dispatcher.Context.GetUserConfig(ConfigType.Language) ?? _language,
                geo = _userGeo,
                server = BIServer,
                subject = (int)subject,
                category,
                action = action.ToString(),
                page = (int)page,
                count,
                ecid
            });
            lock (_fileLock)
            {
                // Joined as the installer joins its paths, so this is the installer's BIDB_FILE_PATH.
                File.AppendAllText(_dataFolder + "\\" + BIDB_FILE_NAME, line + Environment.NewLine);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Takes the stored events out of the given BI.bidb and returns how many it took.
        /// </summary>
        public int UploadStoredEvents(string bidbFilePath)
        {
            lock (_fileLock)
            {
                if (!File.Exists(bidbFilePath))
                {
                    return 0;
                }
                string[] lines = File.ReadAllLines(bidbFilePath);
                File.WriteAllText(bidbFilePath, string.Empty);
                return Array.FindAll(lines, l => l.Length > 0).Length;
            }
        }
    }
}
