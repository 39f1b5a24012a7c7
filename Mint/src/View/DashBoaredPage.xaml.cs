/*
 * Code-behind for a dashboard page whose gift button opens a fixed gift-ordering web address
 * through the Xamarin.Essentials browser API.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Mint.View
{
    public partial class DashBoaredPage : ContentPage
    {
        public DashBoaredPage()
        {
            InitializeComponent();
        }

        private void Gift_Clicked(object sender, EventArgs e)
        {
            // The task is not awaited, so the click returns immediately and a failure in
            // Browser.OpenAsync is not observed here.
            OpenGiftUrlAsync();
        }

        async Task OpenGiftUrlAsync()
        {
            string url = "https://squareup.com/gift/GIFT_MERCHANT_ID/order";
            // SystemPreferred lets the platform pick its preferred browser presentation.
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
    }
}
