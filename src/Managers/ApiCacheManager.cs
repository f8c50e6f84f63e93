/*
 * Caches JSON results of API calls on disk per cache name and limits how many live calls each name
 * makes per calendar day. GetApiJObjectCache first runs _Initial, which fetches the key, hooks
 * application exit and loads the encoded index of ApiCacheItem records. It then gets or creates
 * the record for the name and hands the call to it. The record either reads its own encoded cache
 * file or calls the API, rewrites the file and counts the call. On exit, Current_Exit saves the
 * whole dictionary, counters included, back to the index file.
 */
using TelroLia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;


using Task = System.Threading.Tasks.Task;

namespace TelroLia.Managers {
    class ApiCacheManager {
        const string ClassName = nameof(ApiCacheManager);
        public static string TAG = $"{GlobalVariable.TAG}{ClassName}";
        /// <summary>
        /// Passed with ClassName to ApiUtility.GetApiSecret in _Initial; the returned Value becomes
        /// CacheKey.
        /// </summary>
        const string Secret = "<ENCRYPTED_API_SECRET>";
        /// <summary>
        /// CacheKey encodes the index and cache file names and their contents, so every cache path
        /// and file depends on it.
        /// </summary>
        static string CacheKey = string.Empty;

        #region Cache
        /// <summary>
        /// A count of 1 makes this an awaitable mutex over initialization, the ApiCacheItems
        /// dictionary and the save on exit.
        /// </summary>
        static SemaphoreSlim ApiCacheSemaphore = new SemaphoreSlim(1);
        static Dictionary<string, ApiCacheItem> ApiCacheItems = new Dictionary<string, ApiCacheItem>();
        /// <summary>
        /// Holds one encoded file per cache name; WriteCacheFile creates the folder on first write.
        /// </summary>
        static string CachedDataDir = Path.Combine(MiscUtils.GetLocalDataPath(), "CachedFiles2");
        static string CachedDataIndexFile = string.Empty;

        /// <summary>
        /// maxCallPerDay of -1 prefers the cache whenever a readable file exists, and force always
        /// makes a live call. Exceptions from the record are logged here and rethrown to the
        /// caller.
        /// </summary>
        public static async Task<JObject> GetApiJObjectCache(string cacheName, BaseApi api, int maxCallPerDay, bool force = false) {
            // Runs on every call but only loads the key and index while CacheKey is still empty.
            await _Initial();

            // A failed or empty key turns caching off for this call: the API is called directly
            // and nothing is counted or stored.
            if (string.IsNullOrWhiteSpace(CacheKey)) {
                LogManager.Log(TAG, "Oops! cache not ready, Just direct per day call");
                return await ApiUtility.GetJObjectResults(api);
            }

            await ApiCacheSemaphore.WaitAsync();
            // Only the lookup and creation of the dictionary entry are under the shared semaphore;
            // the call itself runs under the entry's own lock, so different cache names do not
            // wait for each other.
            if (!ApiCacheItems.ContainsKey(cacheName)) {
                // The cache name also serves as the API name.
                ApiCacheItems[cacheName] = new ApiCacheItem(cacheName, cacheName);
            }
            ApiCacheItem cacheItem = ApiCacheItems[cacheName];
            ApiCacheSemaphore.Release();

            try {
                return await cacheItem.GetApiJObjectResultCached(api, maxCallPerDay, force);
            }
            catch (Exception ex) {
                LogManager.Log(TAG, $"GetApiJObjectCache Get CacheName is {cacheName} has Exception, Message is {ex.Message}, Stack is {ex.StackTrace}");
                throw ex;
            }
        }

        /// <summary>
        /// If GetApiSecret throws, CacheKey stays empty and the next call tries again.
        /// </summary>
        static async Task _Initial() {
            await ApiCacheSemaphore.WaitAsync();
            try {
                if (string.IsNullOrWhiteSpace(CacheKey)) {
                    CacheKey = ApiUtility.GetApiSecret(ClassName, Secret).Value;
                    // The exit handler is attached through the application's dispatcher, because
                    // after the await this method may run off the UI thread.
                    Application.Current.Dispatcher.Invoke(() => {
                        Application.Current.Exit += Current_Exit;
                    });
                    // CacheKey is assigned first because both this file name and the index
                    // decoding need it.
                    CachedDataIndexFile = Path.Combine(MiscUtils.GetLocalDataPath(), $"{DataCoderUtils.Coder(ClassName, CacheKey, false)}.bin");
                    // If the index file is absent or unreadable, the exception is logged and the
                    // empty dictionary stays, while CacheKey is already set, so caching still starts
                    // afresh.
                    ApiCacheItems = Newtonsoft.Json.Linq.JObject.Parse(DataCoderUtils.Decoder(File.ReadAllText(CachedDataIndexFile), CacheKey)).ToObject<Dictionary<string, ApiCacheItem>>();
                }
            }
            catch (Exception ex) {
                LogManager.Log(TAG, $"_Initial Get ACMK has Exception, Message is {ex.Message}, Stack is {ex.StackTrace}");
            }
            ApiCacheSemaphore.Release();
        }

        /// <summary>
        /// Public fields are the state saved in the index. Locker is private, so every record,
        /// loaded or new, gets its own semaphore from the field initializer.
        /// </summary>
        class ApiCacheItem {
            public string ApiName = string.Empty;
            public string CacheName = string.Empty;
            public string CacheFileName = string.Empty;
            public DateTime LastCallDay = DateTime.MinValue;
            public DateTime LastCallTimeStamp = DateTime.MinValue;
            public int CallCounter = 0;
            SemaphoreSlim Locker = new SemaphoreSlim(1);
            public ApiCacheItem(string apiName, string cacheName) {
                ApiName = apiName;
                CacheName = cacheName;
                CacheFileName = Path.Combine(CachedDataDir, $"{DataCoderUtils.Coder(cacheName, CacheKey, false)}.bin");
            }
            private ApiCacheItem() { }

            /// <summary>
            /// For example, with maxCallPerDay 3 and LastCallDay equal to today, CallCounter 3
            /// reads the cache and CallCounter 2 calls the API. If LastCallDay is an older day, the
            /// call always goes live, even when maxCallPerDay is 0.
            /// </summary>
            private bool ShouldUseCache(int maxCallPerDay, DateTime today) {
                if (maxCallPerDay == -1) {
                    return true;
                }
                return LastCallDay.Equals(today) && CallCounter >= maxCallPerDay;
            }

            public async Task<JObject> GetApiJObjectResultCached(BaseApi api, int maxCallPerDay, bool force) {
                try {
                    await Locker.WaitAsync();
                    JObject jsonData = null;
                    var now = DateTime.Now;
                    var today = now.Date;
                    if (!force && ShouldUseCache(maxCallPerDay, today)) {
                        try {
                            // ReadCacheFile returns null for a missing or undecodable file. Parse
                            // then throws, jsonData stays null, and the call falls through to the
                            // API.
                            jsonData = JObject.Parse(ReadCacheFile(CacheFileName));
                        }
                        catch (Exception) {
                            LogManager.Log(TAG, "Parse Failed After ReadCacheFile");
                        }
                    }

                    // The file is written and the counter updated only after the API call returns.
                    // If the call throws, the outer catch releases Locker and nothing is counted.
                    if (jsonData == null) {
                        jsonData = await ApiUtility.GetJObjectResults(api);
                        WriteCacheFile(CacheFileName, jsonData.ToString());
                        // Forced calls are counted too, so they use up the day's allowance.
                        UpdateLastCall(today, now);
                    }

                    Locker.Release();
                    return jsonData;
                }
                catch (Exception ex) {
                    LogManager.Log(TAG, $"GetApiJObjectResultCached CacheName is {CacheName} has Exception, Message is {ex.Message}, Stack is {ex.StackTrace}");
                    Locker.Release();
                    throw ex;
                }
            }

            /// <summary>
            /// For example, if LastCallDay was yesterday, today starts with CallCounter 1. A second
            /// call on the same day raises it to 2.
            /// </summary>
            private void UpdateLastCall(DateTime today, DateTime now) {
                if (LastCallDay.CompareTo(today) < 0) {
                    LastCallDay = today;
                    CallCounter = 1;
                }
                else {
                    ++CallCounter;
                }
                LastCallTimeStamp = now;
            }

            private string ReadCacheFile(string cacheFileName) {
                string content = null;
                try {
                    if (File.Exists(cacheFileName)) {
                        content = DataCoderUtils.Decoder(File.ReadAllText(cacheFileName), CacheKey);
                    }
                    else {
                        // Throwing here sends a missing file to the same log line as a failed
                        // decode, and both return null.
                        throw new Exception("File Not Existed");
                    }
                }
                catch (Exception) {
                    LogManager.Log(TAG, "ReadCacheFile Failed");
                }
                return content;
            }

            /// <summary>
            /// Write failures are only logged, so the caller still gets the live result. The file
            /// may then still hold an older result.
            /// </summary>
            private void WriteCacheFile(string cacheFileName, string content) {
                try {
                    if (!Directory.Exists(CachedDataDir)) {
                        Directory.CreateDirectory(CachedDataDir);
                    }
                    var encCacheContent = DataCoderUtils.Coder(System.Text.Encoding.UTF8.GetBytes(content), CacheKey, true);
                    File.WriteAllText(cacheFileName, encCacheContent);
                }
                catch (Exception) {
                    LogManager.Log(TAG, "WriteCacheFile Write Cache file Failed");
                }
            }

        }
        /// <summary>
        /// The exit event handler cannot await, so it blocks on the semaphore with Wait instead of
        /// WaitAsync.
        /// </summary>
        private static void Current_Exit(object sender, ExitEventArgs e) {
            ApiCacheSemaphore.Wait();
            try {
                var content = JObject.FromObject(ApiCacheItems).ToString();
                File.WriteAllText(CachedDataIndexFile, DataCoderUtils.Coder(content, CacheKey, true));
            }
            catch (Exception ex) {
                LogManager.Log(TAG, $"Current_Exit Save cache index has Exception, Message is {ex.Message}, Stack is {ex.StackTrace}");
            }
            ApiCacheSemaphore.Release();
        }
        #endregion

        public static async Task<JObject> QueryIP2Location(bool isCN, int maxCallPerDay, bool force) {
            var api = new QueryIP2Location(isCN);
            // isCN true and false use separate cache names and so keep separate files and
            // counters.
            return await GetApiJObjectCache($"QueryIP2Location-{isCN}", api, maxCallPerDay, force);
        }
    }
}
