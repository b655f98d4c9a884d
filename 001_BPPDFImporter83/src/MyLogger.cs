namespace BPPDFImporter83
{
    /// <summary>
    /// Every call to Log leaves no trace, because the body is empty.
    /// </summary>
    internal static class MyLogger
    {
        internal static void Log(string message)
        {
        }
    }
}
