/*
 * The three answers a common dialog reports: yes, no, close.
 */
namespace TelroLia.CommonControls.Dialog
{
    public enum CommonDialogResult
    {
        Yes,
        No,
        Close
    }
}
