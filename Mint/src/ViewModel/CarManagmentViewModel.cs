/*
 * Loads the current user's cars from the host service into CarList and lets the user delete or
 * edit them. Delete and update each send one request and, on success, call LoadCarList again so
 * the list shows the server's state. Editing takes two steps in a fixed order: EditVehicalCommand
 * copies the tapped car into the Car* properties and opens the edit page bound to this same
 * instance, then UpdateVehicalCommand sends those properties back. IsBusy is shared by every call
 * and keeps a second delete or update from starting while one is running.
 */
using Mint.Common;
using Mint.Model;
using Mint.View;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;

namespace Mint.ViewModel
{
    public class CarManagmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Car captured by EditVehicalCommand; EditVehical reads its Id and IsActive from here. It
        /// is a separate field from _selectedCar, so setting SelectedCar through a binding does not
        /// change which car an update targets.
        /// </summary>
        CarClass selectedCar;
        public CarManagmentViewModel()
        {
            LoadCarList();
        }
        private ObservableCollection<CarClass> _carList;
        /// <summary>
        /// The getter creates an empty collection on first read, so a binding never sees null
        /// before the first load. LoadCarList replaces the whole collection instead of adding to
        /// it.
        /// </summary>
        public ObservableCollection<CarClass> CarList
        {
            get
            {
                if (_carList == null) _carList = new ObservableCollection<CarClass>();
                return _carList;
            }
            set
            {
                SetProperty(ref _carList, value);
            }
        }

        /// <summary>
        /// CarModel, CarYear, CarMaker, CarColor and CarRegNumber are editable copies of the chosen
        /// car's values. EditVehicalCommand fills them, and EditVehical reads them back. Typing
        /// into them does not change the CarClass held in CarList.
        /// </summary>
        private string _carModel;
        public string CarModel
        {
            get
            {
                return _carModel;
            }
            set
            {
                SetProperty(ref _carModel, value);
            }
        }
        private string _carYear;

        public string CarYear
        {
            get
            {
                return _carYear;
            }
            set
            {
                SetProperty(ref _carYear, value);
            }
        }

        private string _carMaker;

        public string CarMaker
        {
            get
            {
                return _carMaker;
            }
            set
            {
                SetProperty(ref _carMaker, value);
            }
        }

        private string _carColor;

        public string CarColor
        {
            get
            {
                return _carColor;
            }
            set
            {
                SetProperty(ref _carColor, value);
            }
        }

        private string _carRegNumber;

        public string CarRegNumber
        {
            get
            {
                return _carRegNumber;
            }
            set
            {
                SetProperty(ref _carRegNumber, value);
            }
        }

        private bool _isCarRegNumber;

        public bool IsCarRegNumber
        {
            get
            {
                return _isCarRegNumber;
            }
            set
            {
                SetProperty(ref _isCarRegNumber, value);
            }
        }

        private CarClass _selectedCar;
        public CarClass SelectedCar
        {
            get
            {
                return _selectedCar;
            }
            set
            {
                SetProperty(ref _selectedCar, value);
            }
        }

        private ICommand _backCommand;
        /// <summary>
        /// Created on first read and cached, so a binding always gets the same instance. It pops
        /// the top page of the main page's stack without awaiting the returned task.
        /// </summary>
        public ICommand BackCommand
        {
            get => _backCommand ?? (_backCommand = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PopAsync();
            }));
            set { _backCommand = value; }
        }

        private ICommand _deleteVehicalCommand;
        public ICommand DeleteVehicalCommand
        {
            // The CarClass comes from the command parameter, usually the row the user tapped.
            get => _deleteVehicalCommand ?? (_deleteVehicalCommand = new Command<CarClass>((obj) =>
            {
                DeleteVehical(obj);
            }));
            set { _deleteVehicalCommand = value; }
        }

        private ICommand _editVehicalCommand;
        public ICommand EditVehicalCommand
        {
            get => _editVehicalCommand ?? (_editVehicalCommand = new Command<CarClass>((obj) =>
            {
                // The fields are copied before the page is pushed, so the edit page shows the
                // car's values as soon as it binds.
                selectedCar = obj;
                CarColor = selectedCar.CarColor;
                CarModel = selectedCar.CarModel;
                CarYear = selectedCar.CarYear;
                CarRegNumber = selectedCar.CarRegNumber;
                CarMaker = selectedCar.CarMake;
                // The edit page is bound to this instance, which is why UpdateVehicalCommand there
                // can read the same Car* properties.
                Application.Current.MainPage.Navigation.PushAsync(new EditVehiclePage { BindingContext = this });
            }));
            set { _editVehicalCommand = value; }
        }

        private ICommand _updateVehicalCommand;
        public ICommand UpdateVehicalCommand
        {
            get => _updateVehicalCommand ?? (_updateVehicalCommand = new Command(() =>
            {
                EditVehical();
            }));
            set { _updateVehicalCommand = value; }
        }

        /// <summary>
        /// Sets IsBusy and requests the user's cars. A successful response replaces CarList. A
        /// failed one shows the server message. A null response does nothing.
        /// </summary>
        private void LoadCarList()
        {
            try
            {
                IsBusy = true;
                // Page 0 with a page size of 20 is the only request made, and no later pages are
                // fetched. If App.CurrentUser is null, the exception is swallowed by the outer
                // catch and IsBusy stays true, because only the callback's finally clears it.
                var request = new CarListRequest
                {
                    PagerParams = new PagerParams()
                    {
                        CurrentPage = 0,
                        PageSize = 20
                    },
                    UserId = App.CurrentUser.UserId
                };
                ServiceCaller.CallHostService<CarListRequest, CarListReposne>(request, HostServices.CARLIST, (response) =>
                {
                    try
                    {
                        if (response != null && response.success && response.data != null)
                        {
                            CarList = response.data.ToObservableCollection();
                        }
                        else if (response != null)
                        {
                            // The alert task is not awaited, so the callback finishes right away.
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        private void DeleteVehical(CarClass carClass)
        {
            try
            {
                // The request copies every field of the tapped car. Convert.ToBoolean turns a null
                // IsActive into false.
                var request = new CarDeleteRequest
                {
                    CarColor = carClass.CarColor,
                    CarMake = carClass.CarMake,
                    CarModel = carClass.CarModel,
                    CarRegNumber = carClass.CarRegNumber,
                    CarYear = carClass.CarYear,
                    Id = carClass.Id,
                    IsActive = Convert.ToBoolean(carClass?.IsActive),
                    UserId = App.CurrentUser.UserId
                };
                // This check comes after the request is built. A tap made while another call is
                // busy builds the request and then returns without sending it.
                if (IsBusy) return;
                IsBusy = true;
                ServiceCaller.CallHostService<CarDeleteRequest, ResponseBaseClass>(request, HostServices.DELETE_CAR, (response) =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {
                            // A successful delete reloads the list instead of removing the row
                            // locally.
                            LoadCarList();
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Needs EditVehicalCommand to have run first. Otherwise selectedCar is null, reading its
        /// Id throws, the outer catch drops the exception, and nothing is sent.
        /// </summary>
        private void EditVehical()
        {
            try
            {
                if (IsBusy) return;
               
                // The new values come from the edited properties, while Id and IsActive come from
                // the captured car. The request type matches the one used for delete, but it goes
                // to UPDATE_CAR.
                var request = new CarDeleteRequest
                {
                    CarColor = CarColor,
                    CarMake = CarMaker,
                    CarModel = CarModel,
                    CarRegNumber = CarRegNumber,
                    CarYear = CarYear,
                    Id = selectedCar.Id,
                    IsActive = Convert.ToBoolean(selectedCar?.IsActive),
                    UserId = App.CurrentUser.UserId
                };

                IsBusy = true;
                ServiceCaller.CallHostService<CarDeleteRequest, ResponseBaseClass>(request, HostServices.UPDATE_CAR, (response) =>
                {
                    try
                    {
                        if (response != null && response.success)
                        {
                            // On success the steps run in order: reload the list, show the server
                            // message, then pop the edit page back to the list.
                            LoadCarList();
                            Application.Current.MainPage.DisplayAlert("Success", response.message, "Ok");
                            Application.Current.MainPage.Navigation.PopAsync();
                        }
                        else if (response != null)
                        {
                            Application.Current.MainPage.DisplayAlert("alert", response.message, "Ok");
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
    }
}
