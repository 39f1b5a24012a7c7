/*
 * Code-behind for a page where tapping a label copies the app's device token to the clipboard.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        private void toeknLabel_Clicked(object sender, EventArgs e)
        {
            // The copy task is not awaited, so the handler returns before the clipboard is
            // written.
            Clipboard.SetTextAsync(App.DeviceToken);
        }
    }
}
