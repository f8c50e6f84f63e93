/*
 * Finds which processes hold a file by asking the Windows Restart Manager through P/Invoke.
 * WhoIsLocking opens a session and registers the one path. It then calls RmGetList once with no
 * buffer to learn how many entries there are, and again with an array of that size, and maps each
 * process id to a Process. The session is ended in a finally block after it starts, and exceptions
 * are logged and give null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TelroLia.Managers;

namespace TelroLia.Utils
{
    public static class FileUtil
    {
        private static readonly string TAG = GlobalVariable.TAG + nameof(FileUtil);
        /// <summary>
        /// RmGetList returns this when the buffer is too small, which here is the sign that some
        /// process holds the file.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// The Unicode charset makes the inline strings marshal as UTF-16 character arrays,
        /// matching the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            /// <summary>
            /// SizeConst is the maximum name length plus one for the terminating null, so the field
            /// matches the native fixed-size array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        /// <summary>
        /// The processes holding the file, from the Windows Restart Manager. Empty when none, null
        /// on failure.
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            try
            {
                // The key buffer must hold CCH_RM_SESSION_KEY + 1 characters; a GUID string does.
                if (RmStartSession(out uint handle, 0, Guid.NewGuid().ToString()) != 0)
                {
                    return null;
                }

                try
                {
                    uint count = 0;
                    uint rebootReasons = 0;
                    // The first RmGetList call passes a zero-size buffer only to learn needed. Any
                    // result other than ERROR_MORE_DATA, including success with nothing to list,
                    // gives an empty list.
                    if (RmRegisterResources(handle, 1, new[] { path }, 0, null, 0, null) != 0
                        || RmGetList(handle, out uint needed, ref count, null, ref rebootReasons) != ERROR_MORE_DATA)
                    {
                        return new List<Process>();
                    }

                    RM_PROCESS_INFO[] infos = new RM_PROCESS_INFO[needed];
                    // count goes in as the array's capacity and comes back as the number of
                    // entries filled, which bounds the loop.
                    count = needed;
                    // If more processes opened the file between the two calls, the buffer is too
                    // small again, and this path returns null.
                    if (RmGetList(handle, out needed, ref count, infos, ref rebootReasons) != 0)
                    {
                        return null;
                    }

                    List<Process> processes = new List<Process>();
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            // GetProcessById throws ArgumentException for an id that is no longer
                            // running.
                            processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // The process has ended since the list was taken.
                        }
                    }
                    return processes;
                }
                finally
                {
                    // This runs on every return inside the block, so the session handle is
                    // released whenever a session was started.
                    RmEndSession(handle);
                }
            }
            catch (Exception e)
            {
                LogManager.Log(TAG, "-- Exception --, Message : " + e.Message + ", StackTrace : " + e.StackTrace);
            }
            return null;
        }
    }
}
