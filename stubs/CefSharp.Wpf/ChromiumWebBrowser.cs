// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (NuGet serves no CefSharp here). It is not a
// Chromium browser: it shows the address in WPF's own WebBrowser and raises FrameLoadEnd once the
// page is loaded. Only the members that TalraTec calls are here.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IDisposable
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null, OnAddressChanged));

        private readonly WebBrowser _webBrowser = new WebBrowser();

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public ChromiumWebBrowser()
        {
            Content = _webBrowser;
            Browser = new Browser(new Frame(true, _webBrowser));
            _webBrowser.LoadCompleted += (sender, e) => FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(Browser, Browser.MainFrame));
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public Browser Browser { get; }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewValue as string))
            {
                ((ChromiumWebBrowser)d)._webBrowser.Navigate(new Uri((string)e.NewValue));
            }
        }

        public void Dispose()
        {
            _webBrowser.Dispose();
        }
    }
}
