/*
 * Code-behind for the recovery code page; it only builds the controls declared in its compiled
 * XAML.
 */
using Mint.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoveryCodePage : ContentPage
    {
        public RecoveryCodePage()
        {
            InitializeComponent();
        }
    }
}
