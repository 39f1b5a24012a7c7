/*
 * Code-behind for a content page whose only work is loading its XAML-defined layout.
 */
using Mint.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    public partial class AddNewVehicale : ContentPage
    {
        public AddNewVehicale()
        {
            InitializeComponent();
        }
    }
}
