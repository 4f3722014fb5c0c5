namespace ToolBox
{
    /// <summary>
    /// Stands in for the obfuscator's hidden-string table. The strings cannot be had and are not
    /// decoded: each id gives back its own digits.
    /// </summary>
    internal static class RuntimeChecks
    {
        internal static string GetString(int id)
        {
            return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
