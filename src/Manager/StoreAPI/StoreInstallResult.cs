/*
 * How a store download and install ended: completed, canceled, failed.
 */
namespace TelroLia.Manager.StoreAPI.DownloadInstallManager
{
    public enum StoreInstallResult
    {
        Completed,
        Canceled,
        Failed
    }
}
