// Stand-in for the maker's BI client: hands out one tracking manager per id and keeps the user
// settings given to it.
using System.Collections.Generic;
using BusinessIntelligenceCollection.Collection;

namespace BusinessIntelligenceCollection
{
    public static class BusinessIntelligenceWin32Dispatcher
    {
        public static class Context
        {
            private static readonly Dictionary<TrackingManagerID, BITrackingManager> Managers = new Dictionary<TrackingManagerID, BITrackingManager>();
            private static readonly Dictionary<ConfigType, string> UserConfig = new Dictionary<ConfigType, string>();

            public static BITrackingManager GetInstance(TrackingManagerID id)
            {
                lock (Managers)
                {
                    if (!Managers.TryGetValue(id, out BITrackingManager manager))
                    {
                        manager = new BITrackingManager();
                        Managers[id] = manager;
                    }
                    return manager;
                }
            }

            public static void SetUserConfig(ConfigType type, string value)
            {
                lock (UserConfig)
                {
                    UserConfig[type] = value;
                }
            }

            internal static string GetUserConfig(ConfigType type)
            {
                lock (UserConfig)
                {
                    return UserConfig.TryGetValue(type, out string value) ? value : null;
                }
            }
        }
    }
}
