using System.Windows;

namespace MakeMe3D
{
    /// <summary>
    /// The processor load warning, shown without blocking the conversion.
    /// </summary>
    public partial class wndAddResolution : Window
    {
        public wndAddResolution(string sWarning)
        {
            this.InitializeComponent();
            txtWarning.Text = sWarning;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
