/*
 * Appends one formatted line per Log call to a log file named from GlobalVariable.PageName and
 * today's date. All writes are serialized by a lock, and errors go only to the console. Each time
 * the file name changes, GetLogName deletes log files for the page that were created more than
 * seven days ago.
 */
using TelroLia.Utils;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TelroLia.Managers {
    class LogManager {
        static string TAG = $"{GlobalVariable.TAG}{nameof(LogManager)}";
        /// <summary>
        /// Each Log call enters it before its try and exits it in finally, so an exception never
        /// leaves it held.
        /// Monitor is re-entrant, so DeleteTimeoutLogFile may log from inside Log.
        /// </summary>
        private static readonly object LogLock = new object();
        private static readonly string LogFolderPath = $"{GlobalVariable.LogFolderPath}\\Log";
        /// <summary>
        /// Holds the current log file name; GetLogName rebuilds it on the first call, on a new day,
        /// or when PageName changes.
        /// </summary>
        static string LogFileName = string.Empty;

        /// <summary>
        /// memberName and sourceLineNumber are filled in from the caller through the caller-info
        /// attributes. Each line has the form [timestamp][class.member][line]: message.
        /// </summary>
        public static void Log(string className, string message = "",
    [CallerMemberName] string memberName = "",
    [CallerLineNumber] int sourceLineNumber = 0) {
            Monitor.Enter(LogLock);
            try {
                // GetLogName runs before the folder check. On a first run, the cleanup can
                // therefore hit a missing folder, and its catch logs the error through a nested
                // Log call.
                LogFileName = GetLogName();

                if (!Directory.Exists(LogFolderPath))
                    Directory.CreateDirectory(LogFolderPath);

                string logDetail = string.Format("[{0}][{1}.{2}][{3}]: {4}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff"),
                    className,
                    memberName,
                    sourceLineNumber,
                    message);

                using (StreamWriter swOut = File.AppendText(Path.Combine(LogFolderPath, LogFileName))) {
                    swOut.WriteLine(logDetail);
                }
            }
            catch (Exception ex) {
                System.Console.WriteLine(ex.Message);
            }
            finally {
                Monitor.Exit(LogLock);
            }
        }

        public static string GetLogName() {
            string strDate = DateTime.Now.ToString("yyyyMMdd");
            // The name is rebuilt when it lacks either the page name or today's yyyyMMdd string.
            // The nested Log call from the cleanup finds the name already set, so cleanup does not
            // run again.
            if (LogFileName == string.Empty || !(LogFileName.Contains(GlobalVariable.PageName) && LogFileName.Contains(strDate))) {
                LogFileName = $"{GlobalVariable.PageName}_{strDate}.log";
                // Delete Timeout Log File
                DeleteTimeoutLogFile(GlobalVariable.PageName);
            }
            return LogFileName;
        }

        public static void DeleteTimeoutLogFile(string PageName) {
            try {
                string[] strlogFiles = Directory.GetFiles(LogFolderPath, PageName + "_*.log", SearchOption.TopDirectoryOnly);
                DateTime nowDate = DateTime.Now;
                foreach ( var strFile in strlogFiles) {
                    // For example, a file created eight days ago is deleted and one created six
                    // days ago is kept.
                    if (DateTime.Compare(File.GetCreationTime(strFile).AddDays(7), nowDate) < 0) {
                        File.Delete(strFile);
                    }
                }
            }
            catch (Exception e) {
                // Log is called from inside the outer Log on the same thread, which already holds
                // LogLock, so Monitor.Enter passes again.
                LogManager.Log(TAG, $"[DeleteTimeoutLogFile][Exception], HResult : 0x{e.HResult:X8}, Message : {e.Message}");
                LogManager.Log(TAG, $"[DeleteTimeoutLogFile][Exception], StackTrace : {e.StackTrace}");
            }
        }
    }
}
