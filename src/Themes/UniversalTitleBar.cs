namespace TelroLia.Themes
{
    /// <summary>
    /// The title bar of a window that uses <see cref="UniversalWindowStyle"/>.
    /// </summary>
    public class UniversalTitleBar
    {
    }
}
