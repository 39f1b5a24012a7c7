using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mint.Model;
using Mint.View;
using Mint.ViewModel;
using Xamarin.Forms;

namespace Mint
{
    public partial class App : Application
    {
        #region Properties
        /// <summary>
        /// Keys of the saved credentials: the user name in Application.Properties, the password in
        /// the device's SecureStorage.
        /// </summary>
        public const string UserName = "UserName";
        public const string Password = "Password";

        /// <summary>
        /// Filled by the platform head: the push service's token and the device's id.
        /// </summary>
        public static string DeviceToken { get; set; }
        public static string DeviceId { get; set; }

        public static LoginResponse CurrentUser { get; set; }
        /// <summary>
        /// The login page's logo path; a blank placeholder.
        /// </summary>
        public static string PathData { get; set; } = "M0,0";
        public static ObservableCollection<ProductClass> PackageList { get; set; }
        public static ObservableCollection<ServiceCentreLocation> ServiceLocation { get; set; }
        public static List<AppointmentSlotConfiguration> AppointmentSlotConfigurations { get; set; }
        public static bool IsTwelveTimeFormat { get; set; }
        #endregion

        public App()
        {
            InitializeComponent();
            // Saved credentials log in at once.
            var userName = Properties.ContainsKey(UserName) ? Properties[UserName] as string : null;
            var password = Xamarin.Essentials.SecureStorage.GetAsync(Password).Result;
            var isLogin = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
            MainPage = new LoginPage()
            {
                BindingContext = new LoginPageViewModel(isLogin, userName, password)
            };
        }
    }
}
