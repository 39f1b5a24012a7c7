/*
 * Code-behind of the view appointment page; it only loads the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewAppointmentPage : ContentPage
    {
        public ViewAppointmentPage()
        {
            InitializeComponent();
        }
    }
}
