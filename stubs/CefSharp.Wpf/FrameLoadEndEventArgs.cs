// Stand-in for CefSharp's frame events (NuGet serves no CefSharp here): the loaded frame runs
// script through WPF's WebBrowser.
using System;
using System.Windows.Controls;

namespace CefSharp
{
    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(Browser browser, Frame frame)
        {
            Browser = browser;
            Frame = frame;
        }

        public Browser Browser { get; }

        public Frame Frame { get; }
    }

    public class Browser
    {
        public Browser(Frame mainFrame)
        {
            MainFrame = mainFrame;
        }

        public Frame MainFrame { get; }
    }

    public class Frame
    {
        private readonly WebBrowser _webBrowser;

        public Frame(bool isMain, WebBrowser webBrowser)
        {
            IsMain = isMain;
            _webBrowser = webBrowser;
        }

        public bool IsMain { get; }

        /// <summary>
        /// Runs the code in the loaded page; the script URL and start line only label it in CEF.
        /// </summary>
        public void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine)
        {
            _webBrowser.Dispatcher.BeginInvoke(new Action(() => _webBrowser.InvokeScript("eval", code)));
        }
    }
}
