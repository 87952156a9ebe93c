// Stand-in for the mail client's exe, which can't be had here: it does nothing. Its file version,
// 16.0, is what OfficeVersionDetector reads through the App Paths entry that points at it.
namespace Outlook
{
    public static class Program
    {
        public static void Main()
        {
        }
    }
}
