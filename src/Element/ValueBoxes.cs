/*
 * Hands out two shared boxed booleans, so converting a bool to object reuses them.
 */
namespace TelroLia.Element
{
    internal static class ValueBoxes
    {
        internal static object BooleanBox(bool value)
        {
            return value ? ValueBoxes.TrueBox : ValueBoxes.FalseBox;
        }

        internal static object TrueBox = true;
        internal static object FalseBox = false;
    }
}
