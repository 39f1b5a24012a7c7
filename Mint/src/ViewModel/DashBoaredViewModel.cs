/*
 * Drives the dashboard, which shows products from the host service along with three fixed
 * promotional cards. Its commands open the profile, booking and appointment pages or an external
 * link. The constructor starts the product and appointment-configuration loads. The location load
 * is chained after the product callback. The results are stored in App-wide collections,
 * App.PackageList, App.ServiceLocation and App.AppointmentSlotConfigurations, which other pages
 * can read. IsBusy guards the booking and link commands against repeated taps.
 */
using Mint.Common;
using static Mint.Common.HostServices;
using Mint.Model;
using Mint.View;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mint.ViewModel
{
    public class DashBoaredViewModel : BaseViewModel
    {
        /// <summary>
        /// The two calls are not ordered relative to each other. LoadLocation only starts from
        /// inside LoadProduct's callback.
        /// </summary>
        public DashBoaredViewModel()
        {
            LoadProduct();
            LoadAppointmentCOnfiguration();
        }
        private ObservableCollection<ProductClass> _packageList;
        /// <summary>
        /// This list holds only ServiceItem products plus the three fixed cards. Other product
        /// types go only into App.PackageList.
        /// </summary>
        public ObservableCollection<ProductClass> PackageList
        {
            get
            {
                if (_packageList == null) _packageList = new ObservableCollection<ProductClass>();
                return _packageList;
            }
            set
            {
                SetProperty(ref _packageList, value);
            }
        }


        private ICommand _profileCommand;
        public ICommand ProfileCommand
        {
            // Each tap pushes a new ProfilePage with a new ProfileViewModel.
            get => _profileCommand ?? (_profileCommand = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new ProfilePage() { BindingContext = new ProfileViewModel() });
            }));
            set { _profileCommand = value; }
        }

        private ICommand _bookAppointment;
        public ICommand BookAppointment
        {
            // The tapped product is passed to a new AppointmentViewModel together with null as its
            // second argument. Any exception thrown while pushing is shown in an alert.
            get => _bookAppointment ?? (_bookAppointment = new Command<ProductClass>((obj) =>
            {
                if (IsBusy) return;
                IsBusy = true;
                try
                {
                    Application.Current.MainPage.Navigation.PushAsync(new AppointmentBookPage() { BindingContext = new AppointmentViewModel(obj, null) });

                }
                catch (Exception ex)
                {
                    Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
                }
                finally
                {
                    // PushAsync is not awaited, so IsBusy is cleared as soon as the task is
                    // returned. The guard only covers taps that arrive before that point.
                    IsBusy = false;

                }
            }));
            set { _bookAppointment = value; }
        }

        private ICommand _viewAppoinmentCommand;

        public ICommand ViewAppoinmentCommand
        {
            // ViewAppoinmentCommand and PackgeDetailCommand both push a ViewAppointmentPage with a
            // new ViewAppointmentViewModel.
            get => _viewAppoinmentCommand ?? (_viewAppoinmentCommand = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new ViewAppointmentPage() { BindingContext = new ViewAppointmentViewModel() });
            }));
            set { _viewAppoinmentCommand = value; }
        }

        private ICommand _packgeDetailCommand;
        public ICommand PackgeDetailCommand
        {
            get => _packgeDetailCommand ?? (_packgeDetailCommand = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new ViewAppointmentPage() { BindingContext = new ViewAppointmentViewModel() });
            }));
            set { _packgeDetailCommand = value; }
        }

        private ICommand _viewUrlCommand;
        public ICommand ViewUrlCommand
        {
            // Opens the tapped product's Url in the system-preferred browser. OpenAsync is not
            // awaited, so the catch only sees exceptions thrown before it returns its task.
            get => _viewUrlCommand ?? (_viewUrlCommand = new Command<ProductClass>((obj) =>
            {
                if (IsBusy) return;
                IsBusy = true;
                try
                {
                    Browser.OpenAsync(obj.Url, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
                }
                finally
                {
                    IsBusy = false;
                }
            }));
            set { _viewUrlCommand = value; }
        }


        /// <summary>
        /// Requests page 0 with 20 products. For each returned item it sets display fields, sorts
        /// the item into PackageList and App.PackageList, and then appends the three fixed cards.
        /// </summary>
        private void LoadProduct()
        {
            var request = new ProductModel
            {
                PagerParams = new PagerParams()
                {
                    CurrentPage = 0,
                    PageSize = 20
                }
            };
          
            // Resetting the list first leaves the dashboard empty until the callback fills it. It
            // also stays empty if the response fails.
            PackageList = new ObservableCollection<ProductClass>();

            ServiceCaller.CallHostService<ProductModel, ProductResposne>(request, HostServices.PRODUCTINFO, (response) =>
            {
                try
                {
                    if (response != null && response.success && response.data != null)
                    {
                        // App.PackageList is rebuilt from scratch on every successful load and
                        // receives every returned item, whatever its type.
                        App.PackageList = new ObservableCollection<ProductClass>();
                        foreach (var item in response.data)
                        {
                            // The dollar sign is prefixed to TotalAmount.ToString(). For example,
                            // 25 becomes "$25".
                            item.DisplayAMount = "$" + item.TotalAmount.ToString();
                            item.IsVisibalDescp = string.IsNullOrEmpty(item.Description) ? false : true;
                            if (item.ProductType == ProductType.Item)
                            {
                                // Only items of type Item get an image chosen by name. "Rose
                                // bouquet" uppercases to "ROSE BOUQUET", contains "BOUQUET", and
                                // so gets "flower.jpeg". Any other name gets "Login_Logo".
                                item.ImageUrl = item.Name.ToUpper().Contains("BOUQUET") ? "flower.jpeg" : "Login_Logo";
                            }
                            if (item.ProductType == ProductType.ServiceItem)
                            {
                                PackageList.Add(item);
                            }
                            App.PackageList.Add(item);
                        }
                        // The jobs, membership and gift cards are built locally with IsGift set
                        // and a button title and Url for ViewUrlCommand. They are added only when
                        // the product response succeeds, and they always come after the service
                        // items.
                        var jobs = new ProductClass { IsGift = true, ButtonTitle = "Apply Now", Url = "https://www.carcare.example/jobs", Name = "APPLY NOW", Description = "Flexible Schedule", IsVisibalDescp = true };
                        jobs.ProductFeatures = new System.Collections.Generic.List<ProductFeatureViewModel>();
                        jobs.ProductFeatures = new System.Collections.Generic.List<ProductFeatureViewModel>();
                        jobs.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId=201, FeatureName="Self Motivated" });
                        jobs.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 202, FeatureName = "Clean Cut  " });
                        jobs.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 203, FeatureName = "Customer Services" });
                      
                        PackageList.Add(jobs);

                        var memberShip = new ProductClass { IsGift = true, Name = "MEMBERSHIP", Description = "24/7 Booking" ,IsVisibalDescp=true, ButtonTitle = "Join Now", Url = "https://www.carcare.example/memberships" };
                        memberShip.ProductFeatures = new System.Collections.Generic.List<ProductFeatureViewModel>();
                        memberShip.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 205, FeatureName = "Discounts" });
                        memberShip.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 206, FeatureName = "Priority Scheduling " });
                        memberShip.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 207, FeatureName = "Flat fee of $10 per Month" });
                        PackageList.Add(memberShip);

                        var gift = new ProductClass { IsGift = true, Name = "GIFT CARDS", ButtonTitle = "Give A Gift", Url = "https://squareup.com/gift/YOUR_MERCHANT_ID/order",  Description = "Give a gift to a cleaner ride", IsVisibalDescp = true};
                        gift.ProductFeatures = new System.Collections.Generic.List<ProductFeatureViewModel>();
                        gift.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 208, FeatureName = "Birthdays" });
                        gift.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 209, FeatureName = "Anniversaries" });
                        gift.ProductFeatures.Add(new ProductFeatureViewModel() { ProductId = 210, FeatureName = "Valentine's day and more" });
                        
                        PackageList.Add(gift);
                    }
                }
                finally
                {
                    // The finally runs even when the response fails or the loop throws, so
                    // LoadLocation always follows the product load. There is no catch, so an
                    // exception from the loop still leaves this method.
                    IsBusy = false;
                    LoadLocation();
                }
            });
        }

        /// <summary>
        /// Uses the same page-0, size-20 request type as the product load. It only sets
        /// App.ServiceLocation, and only when the response succeeds with data.
        /// </summary>
        private void LoadLocation()
        {
            var request = new ProductModel
            {
                PagerParams = new PagerParams()
                {
                    CurrentPage = 0,
                    PageSize = 20
                }
            };
            ServiceCaller.CallHostService<ProductModel, ServiceLocationResposne>(request, HostServices.APPOINTMENT_LOCATION, (response) =>
            {
                try
                {
                    if (response != null && response.success && response.data != null)
                    {
                        App.ServiceLocation = response.data.ToObservableCollection();
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Uses the GET service variant, which sends no request body. Any exception, whether
        /// synchronous or in the callback, is dropped, and App.AppointmentSlotConfigurations keeps
        /// its previous value.
        /// </summary>
        void LoadAppointmentCOnfiguration()
        {
            try
            {
                ServiceCaller.CallHostGetService<AppointmentSlotConfigurationResponse>(HostServices.APPOINTMENT_CONFIGURATION, (response) =>
                {
                    try
                    {
                        // Only success is checked, so a successful response with null data stores
                        // null.
                        if (response != null && response.success )
                        {
                            App.AppointmentSlotConfigurations = response.data;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
    }
}
