/*
 * Code-behind for the registration page: it builds the XAML-declared controls, and its error-icon
 * click and password unfocus handlers run no code.
 */
using Mint.View;
using Mint.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
        }

        private void TextEdit_ErrorIconClicked(object sender, EventArgs e)
        {

        }

        private void PasswordEdit_Unfocused(object sender, FocusEventArgs e)
        {

        }
    }
}
