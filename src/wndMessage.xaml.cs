using System.Windows;

namespace MakeMe3D
{
    /// <summary>
    /// Shows a message with an OK button. Without buttons it serves as a modeless "loading" note
    /// that its caller closes.
    /// </summary>
    public partial class wndMessage : Window
    {
        public wndMessage(string sMessage)
        {
            this.InitializeComponent();
            txtMessage.Text = sMessage;
        }

        public void HideButtons()
        {
            btnOK.Visibility = Visibility.Collapsed;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
