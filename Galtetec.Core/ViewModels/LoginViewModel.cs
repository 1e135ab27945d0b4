/*
 * Runs a two-stage phone sign-in. Stage one sends the phone number, prefixed with the country
 * calling code unless it already has "+", to the service. The reply gives an id and whether the
 * number is new. Stage two sends the access code, plus a name for new numbers, with that id, then
 * initializes sync with the returned token, registers push and replaces this screen with home. The
 * country is set from device info at construction and from CountryChangedMessage messages. Editing
 * the phone or country drops back to stage one, and CanExecuteContinue checks the input required
 * by the current stage.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using Galtetec.Core.Services;
using Galtetec.Core.Models;
using System.Net.Http;
using Galtetec.Core.Properties;
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.ViewModels.Contacts;
using System.Linq;

namespace Galtetec.Core.ViewModels
{
    public class LoginViewModel : MvxViewModel
    {
        readonly IGaltetecService _galtetecService;
        readonly ISharedPreferenceManager _sharedPreferenceManager;
        readonly IPushService _pushService;
        readonly ISyncService _syncService;
        bool _isLoading;
        /// <summary>
        /// Stays empty until SetCountryCode reads the device language; it is checked for the
        /// agreement text and sent with Register.
        /// </summary>
        public string Language = "";

        public LoginViewModel(IGaltetecService galtetecService, ISharedPreferenceManager sharedPreferenceManager,
            IPushService pushService, ISyncService syncService)
        {
            _galtetecService = galtetecService;
            _sharedPreferenceManager = sharedPreferenceManager;
            _pushService = pushService;
            _syncService = syncService;
            // The subscription token is kept in a field because the MvvmCross messenger holds
            // subscriptions weakly by default, and a dropped token would end the subscription.
            _messenger = Mvx.Resolve<IMvxMessenger>();
            _countryChangeSubscriptionToken = _messenger.Subscribe<CountryChangedMessage>((message) =>
            {
                Country = message.Country;
            }
            );

            // Country is still null here, so the Phone setter sees no selected country and calls
            // SetCountryCode. It also sets Key to "", which CanExecuteContinue needs before it can
            // call Key.Trim().
            Phone = "";
            // A placeholder with an empty Code keeps CountrySelected false until the next line
            // resolves a real country.
            Country = new Country(Strings.ChooseCountry, "", "");
            SetCountryCode();
            // These are substring tests on the lower-cased language, so "ru-RU" matches "ru". For
            // any other language AgreementMessage stays empty.
            if (Language.ToLower().Contains("ru") || Language.ToLower().Contains("be") || Language.ToLower().Contains("uk"))
            {
                AgreementMessage = Strings.Agreement;
            }
        }

        /// <summary>
        /// Sets Language, then CountryCode. The CountryCode setter then replaces Country, so any
        /// earlier country choice is overwritten.
        /// </summary>
        void SetCountryCode()
        {
            var infoService = Mvx.Resolve<IDeviceInfoService>();
            if (infoService != null)
            {
                Language = infoService.GetLanguage();
                CountryCode = infoService.GetCountryCode();
            }
        }

        /// <summary>
        /// This initial value is replaced with "" in the constructor.
        /// </summary>
        string _phone = "75555555555";
        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                ErrorMessage = "";
                Key = "";
                if (IsStageTwo)
                {
                    IsRegistration = false;
                    IsLogin = false;
                }
                // A leading "+" means the number carries its own calling code. The country is
                // cleared through the field, so CallingCode becomes "" and CanExecuteContinue uses
                // the pattern that allows a "+".
                if (Phone.StartsWith("+"))
                {
                    _country = new Country("", "", "");
                    RaisePropertyChanged(() => CountrySelected);
                }
                else if (!CountrySelected)
                {
                    // Without "+" and with no country chosen, the country is re-resolved from the
                    // device. That goes through the Country setter, which clears the error and drops
                    // back to stage one.
                    SetCountryCode();
                }

                RaisePropertyChanged(() => Phone);
                RaisePropertyChanged(() => CanExecuteContinue);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// False for the placeholder country, whose Code is "".
        /// </summary>
        public bool CountrySelected
        {
            get { return Country != null && Country.Code != ""; }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => CanExecuteContinue);
            }
        }

        string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                // Assigning the same value causes no notifications and leaves ErrorMessage
                // untouched.
                if (_key == value)
                    return;
                _key = value;
                ErrorMessage = "";
                RaisePropertyChanged(() => Key);
                RaisePropertyChanged(() => CanExecuteContinue);
            }
        }

        bool _isRegistration;
        public bool IsRegistration
        {
            get
            {
                return _isRegistration;
            }
            set
            {
                _isRegistration = value;
                RaisePropertyChanged(() => IsRegistration);
                RaisePropertyChanged(() => IsStageTwo);
                RaisePropertyChanged(() => CanExecuteContinue);
            }
        }
        bool _isLogin;
        public bool IsLogin
        {
            get
            {
                return _isLogin;
            }
            set
            {
                _isLogin = value;
                RaisePropertyChanged(() => IsStageTwo);
                RaisePropertyChanged(() => CanExecuteContinue);
            }
        }
        /// <summary>
        /// Becomes true once stage one has succeeded. Phone and Country edits reset both flags,
        /// which returns to stage one.
        /// </summary>
        public bool IsStageTwo
        {
            get { return _isRegistration || IsLogin; }
        }

        bool _canExecuteContinue;
        public bool CanExecuteContinue
        {
            // Stage two needs 5 or 6 digits after trimming: " 12345 " passes, "1234567" fails.
            // Registration also needs a non-blank name. Stage one joins calling code and phone
            // with no "+": "7" plus "9161234567" is 11 digits and passes. With no calling code,
            // "+491511234567" passes as an optional "+" followed by 12 digits.
            get
            {
                if (IsBusy)
                    return false;
                if (IsStageTwo)
                {
                    if (_isRegistration)
                        return System.Text.RegularExpressions.Regex.IsMatch(Key.Trim(), @"^\d{5,6}$") &&
                        !String.IsNullOrWhiteSpace(Name);
                    else
                        return System.Text.RegularExpressions.Regex.IsMatch(Key.Trim(), @"^\d{5,6}$");
                }
                if (Country == null || String.IsNullOrEmpty(Phone))
                    return false;
                if (Country.CallingCode != "")
                    return System.Text.RegularExpressions.Regex.IsMatch(Country.CallingCode + Phone, @"^\d{10,15}$");
                else
                    return System.Text.RegularExpressions.Regex.IsMatch(Phone, @"^\+?\d{10,15}$");
            }
        }

        MvxCommand _continueCommand;
        public MvxCommand ContinueCommand
        {
            get
            {
                // The command is created once and then reused.
                _continueCommand = _continueCommand ?? new MvxCommand(DoContinueCommand);
                return _continueCommand;
            }
        }

        /// <summary>
        /// Account id from the stage-one reply. Stage two passes it to CreateUser or Verify.
        /// </summary>
        private string _id;

        string _errorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }
        string _agreementMessage = "";
        public string AgreementMessage
        {
            get
            {
                return _agreementMessage;
            }
            set
            {
                _agreementMessage = value;
                RaisePropertyChanged(() => AgreementMessage);
            }
        }
        public string ContunueButtonText
        {
            get {
                // IsBusy's setter raises the change for this text.
                if (IsBusy)
                    return Strings.PleaseWait;
                return Strings.Start;
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => ContunueButtonText);
                RaisePropertyChanged(() => CanExecuteContinue);
            }
        }

        /// <summary>
        /// Handles both stages. The stage-one branch returns on every path, so the code after it
        /// runs only in stage two.
        /// </summary>
        async void DoContinueCommand()
        {
            // While busy, CanExecuteContinue is false, which blocks a second tap.
            IsBusy = true;
            if (!IsStageTwo)
            {
                try
                {
                    AgreementMessage = "";
                    var phone = "";
                    // Phone "9161234567" with calling code "7" becomes "+79161234567".
                    if (Phone.Contains("+"))
                    {
                        phone = Phone;
                    }
                    else
                    {
                        phone = "+" + Country.CallingCode + Phone;
                    }
                    var result = await _galtetecService.Register(phone, Language);
                    // Any status other than "ok" (case-insensitive) is shown to the user as it is.
                    // The finally still clears IsBusy.
                    if (!result.status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                    {
                        ErrorMessage = result.status;
                        return;
                    }
                    _id = result.result._id;

                    // isReg decides which stage-two call is made: CreateUser, which sends Name, or
                    // Verify.
                    if (result.result.isReg)
                        IsRegistration = true;
                    else
                        IsLogin = true;

                    // The number is shown without its leading "+".
                    ErrorMessage = String.Format(Strings.AccessCodeSentWithNumber, phone.TrimStart('+'));
                    return;
                }
                catch (Exception)
                {
                    ErrorMessage = Strings.ConnectionError;
                    return;
                }
                finally
                {
                    IsBusy = false;

                }
            }

            try
            {
                VerificationModel verificationModel;
                if (IsRegistration)
                {
                    verificationModel = await _galtetecService.CreateUser(_id, Key, Name);
                }
                else
                {
                    verificationModel = await _galtetecService.Verify(_id, Key);
                }

                IsLoading = true;
                // IsLoading brackets only the account sync, not the code check. If the sync
                // throws, the finally below clears it.
                await _syncService.InitMe(verificationModel.result.token);
                IsLoading = false;
                _pushService.RegisterPush();
                // The login screen is closed before home is shown.
                Close(this);
                ShowViewModel<HomeViewModel>();
            }
            catch (HttpRequestException e)
            {
                // A rejected code is detected only by "401" appearing in the exception message
                // text. Any other HTTP failure counts as a connection error.
                if (e.Message.Contains("401"))
                {
                    ErrorMessage = Strings.WrongCode;
                    return;
                }
                ErrorMessage = Strings.ConnectionError;
            }
            catch (Exception)
            {
                ErrorMessage = Strings.ConnectionError;

            }
            finally {
                IsBusy = false;
                IsLoading = false;

            }
        }

        /// <summary>
        /// Finds a country whose Code matches case-insensitively, so "de" would match "DE". A null
        /// or unmatched code sets the placeholder, leaving CountrySelected false.
        /// </summary>
        public string CountryCode
        {
            get {
                return _countryCode;
            }
            set {
                _countryCode = value;
                var c = CountriesViewModel.CountriesDictionary.FirstOrDefault(country => country.Code.Equals(_countryCode, StringComparison.CurrentCultureIgnoreCase));
                if (c != null)
                    Country = c;
                else
                    Country = new Country(Strings.ChooseCountry, "", "");

            }
        }
        private string _countryCode;

        Country _country;
        public Country Country
        {
            get {
                return _country;
            }
            // Every country change, including one from the messenger, clears the error and leaves
            // stage two, so a new access code must be requested.
            set {
                _country = value;
                ErrorMessage = "";
                if (IsStageTwo)
                {
                    IsRegistration = false;
                    IsLogin = false;
                }
                RaisePropertyChanged(() => CanExecuteContinue);
                RaisePropertyChanged(() => Country);
                RaisePropertyChanged(() => CountrySelected);
            }
        }

        private IMvxMessenger _messenger;
        object _countryChangeSubscriptionToken;

        MvxCommand _selectCountryCommand;
        public MvxCommand SelectCountryCommand
        {
            get
            {
                _selectCountryCommand = _selectCountryCommand ?? new MvxCommand(DoSelectCountryCommand);
                return _selectCountryCommand;
            }
        }

        /// <summary>
        /// Only navigates. This view model changes its country only when a CountryChangedMessage
        /// arrives through the subscription made in the constructor.
        /// </summary>
        public async void DoSelectCountryCommand()
        {
            this.ShowViewModel<CountriesViewModel>();
        }


    }

}
