/*
 * Hosts a WebBrowser as the whole content of an 800 by 600 window centered on screen.
 */
namespace Ralbevel.Common
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows one web page modally.
    /// </summary>
    internal class WebWindow : Window
    {
        private WebBrowser webBrowser = new WebBrowser();

        public WebWindow()
        {
            this.Width = 800;
            this.Height = 600;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Content = this.webBrowser;
        }

        public bool? ShowDialog(string url)
        {
            this.Title = url;
            this.webBrowser.Navigate(url);
            // The base parameterless ShowDialog blocks until the window closes and returns its
            // dialog result.
            return this.ShowDialog();
        }
    }
}
