namespace BPPDFImporter83
{
    /// <summary>
    /// Every call to Log leaves a trace line through System.Diagnostics.Trace.
    /// </summary>
    internal static class MyLogger
    {
        internal static void Log(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
