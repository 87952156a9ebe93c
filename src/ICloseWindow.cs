using System;

namespace TalraTec
{
    /// <summary>
    /// A view model that can ask its window to close; the window assigns Close.
    /// </summary>
    public interface ICloseWindow
    {
        Action Close { get; set; }
    }
}
