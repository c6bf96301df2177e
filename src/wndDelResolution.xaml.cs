using System.Windows;

namespace MakeMe3D
{
    /// <summary>
    /// Asks whether the incomplete output file is to be deleted. ShowDialog returns true for yes.
    /// </summary>
    public partial class wndDelResolution : Window
    {
        public wndDelResolution(Window owner)
        {
            this.InitializeComponent();
            if (owner != null)
            {
                Owner = owner;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
