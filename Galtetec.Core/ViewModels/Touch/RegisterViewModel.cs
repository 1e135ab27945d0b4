/*
 * Drives phone entry for registration. It picks a default country from the device and lets the
 * user choose another through CountriesViewModel, whose choice arrives as a CountryChangedMessage.
 * It checks the number with or without that country's calling code. Continue sends the full number
 * and device language to Register and opens CreateUserViewModel or VerifyViewModel depending on
 * the result's isReg. The agreement text is shown only while ErrorMessage is empty.
 */
using System;
using Galtetec.iPhone.ViewModels;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Services;
using MvvmCross.Platform;
using Galtetec.Core.Models;
using Galtetec.Core.ViewModels.Contacts;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Galtetec.Core.ViewModels.Touch
{
	public class RegisterViewModel : ViewModelBase
	{
		private string _agreementMessage = "";
		/// <summary>
		/// Set only by the ErrorMessage setter, never directly by this class.
		/// </summary>
		public string AgreementMessage
		{
			get { return _agreementMessage; }
			set
			{
				_agreementMessage = value;
				RaisePropertyChanged(() => AgreementMessage);
			}
		}
		/// <summary>
		/// Filled from the device and sent with Register.
		/// </summary>
		public string Language { get; set; }
		private readonly IGaltetecService _service;
		private string _phone;
		private string _errorMessage = "";
		private MvvmCross.Core.ViewModels.MvxCommand _selectCountryCommand;
		private MvvmCross.Core.ViewModels.MvxCommand _continueCommand;
		private bool _canExecuteContinue;
		private string _countryCode;
		private Country _country;
		private readonly IMvxMessenger _messenger;
		/// <summary>
		/// Keeping the token in a field keeps the messenger subscription alive as long as this view
		/// model.
		/// </summary>
		private object _countryChangeSubscriptionToken;
		public event EventHandler ErrorMessageChanged;

		public RegisterViewModel()
		{
			_service = Mvx.Resolve<IGaltetecService>();
			_messenger = Mvx.Resolve<IMvxMessenger>();
			// A chosen country replaces the current one and clears the number, which also resets
			// the error and revalidates.
			_countryChangeSubscriptionToken = _messenger.Subscribe<CountryChangedMessage>((message) =>
			{
				Country = message.Country;
				Phone = "";
			});

			// The country is set before Phone, and Phone is given an empty string rather than null
			// because its setter calls StartsWith. If detection found no known country, this empty
			// Phone triggers a second detection.
			SetCountryCode();
			Phone = "";
		}

		/// <summary>
		/// Any edit clears ErrorMessage, which brings back the agreement text. A leading plus typed
		/// while a country with a calling code is selected swaps in a manual placeholder country,
		/// so the number is taken as typed. Clearing the field while the country has an empty
		/// calling code runs device detection again.
		/// </summary>
		public string Phone
		{ 
			get { return _phone;} 
			set
			{
				_phone = value;
                ErrorMessage = "";
				//если пользователь меняет номер телефона на международный - предлагаем ему ввести код страны
				if (_phone.StartsWith("+") && Country != null && !string.IsNullOrEmpty(Country.CallingCode))
				{
					// A placeholder built from the manual-entry label and empty strings.
					// CountrySelected is raised because the Country setter doesn't raise it.
					Country = new Country(Galtetec.Core.Properties.Strings.CountryCodeManual, "","");					          
					RaisePropertyChanged(() => CountrySelected);
				}
				//если пользователь очистил поле номера телефона - пытаемся определить местоположение
				else if (string.IsNullOrEmpty(_phone) && Country != null && Country.CallingCode == "") {
					SetCountryCode();
				}
				Validate();
				RaisePropertyChanged(() => Phone);
				RaisePropertyChanged(() => CanExecuteContinue);

			}
		}

		/// <summary>
		/// определяем страну по настройкам телефона
		/// </summary>
		private void SetCountryCode()
		{
			// When no service comes back, Language and CountryCode keep their values.
			IDeviceInfoService deviceService = Mvx.Resolve<IDeviceInfoService>();
			if (deviceService != null)
            {
                Language = deviceService.GetLanguage();
				CountryCode = deviceService.GetCountryCode();
			}
		}


		/// <summary>
		/// False for a null country or one whose Code is empty.
		/// </summary>
		public bool CountrySelected
		{ 
			get { 
				return Country != null && Country.Code != "";
			}	
		}


		public Country Country
		{ 
			get { return _country;} 
			set
			{
				_country = value;
				RaisePropertyChanged(() => Country);
			}
		}


        /// <summary>
        /// Any non-empty message hides the agreement text; an empty one restores it.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;

                if (!string.IsNullOrEmpty(_errorMessage))
                    AgreementMessage = "";
                else
                    AgreementMessage = Galtetec.Core.Properties.Strings.AgreementIOS;
                
                RaisePropertyChanged("ErrorMessage");
            }
        }
		
		protected override void Validate()
		{
			// Requires one or more leading "+" then 10 to 15 digits; a number typed without "+" is
			// checked with the calling code in front, as Continue sends it.
			ValidateProperty(() => string.IsNullOrEmpty(Phone) || !System.Text.RegularExpressions.Regex.IsMatch(Phone.StartsWith("+") ? Phone : "+" + Country?.CallingCode + Phone, @"^\++\d{10,15}$"), "PhoneValidation");
			base.Validate();
		}

		/// <summary>
		/// Matching runs over the static Countries list.
		/// </summary>
		public string CountryCode
		{ 
			get { return _countryCode;} 
			set
			{
				_countryCode = value;
				// Matching ignores case; an unknown code gives a placeholder country with no calling
				// code.
				var country = Countries.FirstOrDefault(c => c.Code.Equals(_countryCode, StringComparison.CurrentCultureIgnoreCase));
				if (country != null)
					Country = country;
				else
					Country = new Country(Galtetec.Core.Properties.Strings.ChooseCountry, "", "");
			}
		}

		public System.Windows.Input.ICommand SelectCountryCommand{
			get
			{
				_selectCountryCommand = _selectCountryCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(DoSelectCountryCommand);
				return _selectCountryCommand;
			}
		}
		
		/// <summary>
		/// Only opens the picker. The choice comes back through the message subscription, not a
		/// return value.
		/// </summary>
		public async void DoSelectCountryCommand()
		{
			ShowViewModel<Galtetec.Core.ViewModels.Contacts.CountriesViewModel>();
		}

		public System.Windows.Input.ICommand ContinueCommand{
			get
			{
				_continueCommand = _continueCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(DoContinueCommand);
				return _continueCommand;
			}
		}
		
		/// <summary>
		/// A plus anywhere in Phone keeps the input as typed. Otherwise the calling code is
		/// prefixed: code "44" and "7700900123" give "+447700900123". A status other than "ok"
		/// (compared ignoring case) is shown verbatim as the error. Any exception becomes
		/// ConnectionError.
		/// </summary>
		private async void DoContinueCommand()
		{
			IsBusy = true;

			try
			{
                var phone = "";
                if (Phone.Contains("+"))
                    phone = Phone;
                else
                    phone = "+" + Country.CallingCode + Phone;
				var registrationModel = await _service.Register(phone, Language);
				if (!registrationModel.status.Equals("ok", StringComparison.OrdinalIgnoreCase))
				{
					ErrorMessage = registrationModel.status;
					return;
				}
				var id = registrationModel.result._id;
				// Both targets get id and phone as Init parameters. This screen is closed before
				// the next is shown.
				if (registrationModel.result.isReg)
				{
					Close(this);
						ShowViewModel<CreateUserViewModel>(new { id = id, phone = phone });
				}
				else
				{
					Close(this);
					ShowViewModel<VerifyViewModel>(new { id = id, phone = phone });
				}
			}
			catch(Exception ex)
			{
				ErrorMessage = Galtetec.Core.Properties.Strings.ConnectionError;
			}
			finally
			{
				IsBusy = false;	
			}
		}
		
		/// <summary>
		/// With a calling code, code plus number must be 10 to 15 digits with no plus, so "44" and
		/// "7700900123" give 12 digits and pass. Without one, the number may carry a single leading
		/// plus.
		/// </summary>
		public bool CanExecuteContinue
		{ 
			get { 
				if (IsBusy)
					return false;
				if (Country == null || string.IsNullOrEmpty(Phone))
					return false;
                if (Country.CallingCode != "")
					return System.Text.RegularExpressions.Regex.IsMatch(Country.CallingCode + Phone, @"^\d{10,15}$");
                else
                    return System.Text.RegularExpressions.Regex.IsMatch(Phone, @"^\+?\d{10,15}$");
			}	
		}
		
		/// <summary>
		/// Deserialised once from the Countries resource when the type initialises, and shared by
		/// every instance.
		/// </summary>
		public static List<Country> Countries = JsonConvert.DeserializeObject<List<Country>>(Galtetec.Core.Properties.Strings.Countries);
	}
}
