using System.Windows.Controls;

namespace MakeMe3D
{
    /// <summary>
    /// One entry of the 3D mode combo: glasses image, view image and name.
    /// </summary>
    public partial class ucComboItem : UserControl
    {
        public ucComboItem()
        {
            this.InitializeComponent();
        }
    }
}
