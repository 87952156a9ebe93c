namespace TalraTec
{
    /// <summary>
    /// Window message identifiers passed to NativeMethods.MessageHandler.
    /// </summary>
    internal enum WM
    {
    }
}
