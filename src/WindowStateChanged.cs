/*
 * Mirrors one window's state change onto every window of the application. Minimizing minimizes all
 * of them, while maximizing or restoring sets each back to Normal and activates it. A shared flag
 * records whether everything was minimized, so a repeat of the same event does no extra work.
 * ActiveAllWindows brings titled windows to the front without touching that flag.
 */
using System.Windows;

namespace TalraTec
{
    public static class WindowStateChanged
    {
        public static bool IsStartMin;
        /// <summary>
        /// Becomes true after MinimizeAll and false after NormalizeAll; each method acts only when
        /// the flag shows the other state.
        /// </summary>
        private static bool _isMinimized;

        public static void StateChanged(WindowState state)
        {
            switch (state)
            {
                // A maximize restores the windows to Normal rather than maximizing them.
                case WindowState.Maximized:
                    NormalizeAll();
                    break;

                case WindowState.Minimized:
                    MinimizeAll();
                    break;

                case WindowState.Normal:
                    NormalizeAll();
                    break;
            }
        }


        private static void MinimizeAll()
        {
            if (!_isMinimized)
            {
                foreach (Window itm in Application.Current.Windows)
                {
                    if (itm != null)
                    {
                        itm.WindowState = WindowState.Minimized;
                    }
                }
            }

            // Set even when already true, so the next minimize event is ignored until a restore
            // clears it.
            _isMinimized = true;
        }

        private static void NormalizeAll()
        {
            if (_isMinimized)
            {
                foreach (Window itm in Application.Current.Windows)
                {
                    if (itm != null)
                    {
                        // Every window, whatever its title, is set to Normal and activated.
                        if (itm.Title.Equals("TalraTec"))
                        {
                            itm.WindowState = WindowState.Normal;
                            itm.Activate();
                        }
                        else
                        {
                            itm.WindowState = WindowState.Normal;
                            itm.Activate();
                        }
                    }
                }
            }

            _isMinimized = false;
        }
        /// <summary>
        /// Raises each window with a non-empty title by setting Topmost on and then off, which
        /// leaves it in front without keeping it pinned there.
        /// </summary>
        public static void ActiveAllWindows()
        {
            foreach (Window itm in Application.Current.Windows)
            {
                if (itm != null)
                {
                    if (!string.IsNullOrEmpty(itm.Title))
                    {
                        itm.Topmost = true;
                        itm.Topmost = false;
                    }
                }
            }
        }
    }
}
