/*
 * Shows HTML in a draggable window through a WebView2 control, initializing the browser on the
 * first SetHtml call and turning off its accelerator keys and default context menus. Closing only
 * hides the window unless MainPage.IsClosing is set, so the same instance can be shown again.
 * Printing opens the system print dialog.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;

namespace IxvaTra.Views
{
    /// <summary>
    /// Interaction logic for HtmlViewer.xaml
    /// </summary>
    public partial class HtmlViewer : Window
    {
        bool isWebBrowserInitialized = false;

        public HtmlViewer()
        {
            InitializeComponent();
        }

        public async void SetHtml(string html)
        {
            if (!this.isWebBrowserInitialized)
            {
                // The flag is set before the await, so a second call arriving during
                // initialization takes the else branch instead of applying the settings again.
                this.isWebBrowserInitialized = true;

                await this.webBrowser.EnsureCoreWebView2Async();
                this.webBrowser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                this.webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            }
            else
            {
                // A call made while the first call is still initializing the browser waits for
                // that same initialization, which EnsureCoreWebView2Async returns again.
                await this.webBrowser.EnsureCoreWebView2Async();
            }

            this.webBrowser.NavigateToString(html);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void HtmlViewer_OnClosing(object sender, CancelEventArgs e)
        {
            if (!MainPage.IsClosing)
            {
                this.Visibility = Visibility.Hidden;
                e.Cancel = true;
            }
        }

        private void Print_OnClick(object sender, RoutedEventArgs e)
        {
            webBrowser.CoreWebView2.ShowPrintUI(CoreWebView2PrintDialogKind.System);
        }
    }
}
