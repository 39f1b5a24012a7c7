/*
 * Code-behind for the login page that builds its XAML-declared controls.
 */
using Mint.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // Any exception from building the layout is swallowed, so construction never fails.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }

    }
}
