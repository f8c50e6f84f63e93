namespace TelroLia.Utils
{
    /// <summary>
    /// The values GlobalVariable.DisplayTheme takes.
    /// </summary>
    public static class DisplayTheme
    {
        public const int Dark = 127;
        public const int Light = 255;
    }
}
