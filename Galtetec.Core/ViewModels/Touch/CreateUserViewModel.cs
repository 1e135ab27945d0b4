/*
 * Completes signup for an id and phone passed through Init. The user enters a name and a 5 or 6
 * digit code, and Continue creates the user through IGaltetecService. On success the returned
 * token initialises the sync service, push is registered and HomeViewModel replaces this screen.
 * Failures become a message in ErrorMessage rather than an exception.
 */
using System;
using Galtetec.iPhone.ViewModels;
using Galtetec.Core.Services;
using MvvmCross.Platform;
using System.Threading.Tasks;
using System.Net.Http;

namespace Galtetec.Core.ViewModels.Touch
{
	public class CreateUserViewModel : ViewModelBase
	{
		private readonly IGaltetecService _service;
		private MvvmCross.Core.ViewModels.MvxCommand _continueCommand;
		private ISyncService _syncService;
		private bool _canExecuteContinue;
		/// <summary>
		/// Called with the navigation parameters. Phone must not be null because of TrimStart, and
		/// the shown number drops its leading plus.
		/// </summary>
		public void Init(string id, string phone)
		{
			Id = id;
			Phone = phone;
			ErrorMessage = string.Format(Galtetec.Core.Properties.Strings.AccessCodeSentWithNumber, Phone.TrimStart('+'));
		}
		private string _key = "";
		private string _name = "";
		private string _errorMessage = Galtetec.Core.Properties.Strings.AccessCodeSent;

		public CreateUserViewModel()
		{
			_service = Mvx.Resolve<IGaltetecService>();
			_syncService = Mvx.Resolve<ISyncService>();

		}
		
		public string Id { get; set; }

		public string Phone { get; set; }

		/// <summary>
		/// Any edit clears a WrongCode message. Otherwise any message, including the initial
		/// code-sent notice, is cleared once the input already passes CanExecuteContinue.
		/// CanExecuteContinue is computed, so raising it here is what refreshes the button.
		/// </summary>
		public string Key
		{
			get { return _key; }
			set
			{
				_key = value;
				if (ErrorMessage == Galtetec.Core.Properties.Strings.WrongCode)
					ErrorMessage = "";
				else if (CanExecuteContinue)
                {
                    ErrorMessage = "";
                }
				Validate();

				RaisePropertyChanged("Key");
				RaisePropertyChanged("CanExecuteContinue");
				
			}
		}
		
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				Validate();
				RaisePropertyChanged("Name");
				RaisePropertyChanged("CanExecuteContinue");
			}
		}


		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				_errorMessage = value;
				RaisePropertyChanged("ErrorMessage");
			}
		}
		
		/// <summary>
		/// Only the name is checked here. The code is checked through CanExecuteContinue.
		/// </summary>
		protected override void Validate()
        {
			ValidateProperty(() => string.IsNullOrEmpty(Name), "NameValidation");
			
			base.Validate();
		}

		public System.Windows.Input.ICommand ContinueCommand{
			get
			{
				// Created once and reused on later reads.
				_continueCommand = _continueCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(async () => await DoContinueCommand());
				return _continueCommand;
			}
		}
		
		private async Task DoContinueCommand()
		{
			IsBusy = true;

			try
			{
				// Name starts as an empty string, so Trim is safe unless a binding sets null.
				var verificationModel = await _service.CreateUser(Id, Key, Name.Trim());
				await _syncService.InitMe(verificationModel.result.token);
				Mvx.Resolve<Galtetec.Core.Services.IPushService>().RegisterPush();
				Close(this);
				ShowViewModel<HomeViewModel>();
			}
			catch(HttpRequestException ex)
			{
                // A 401 is recognised only by the text of the exception message.
                if (ex.Message.Contains("401"))
                    ErrorMessage = Galtetec.Core.Properties.Strings.WrongCode;
                else
                    ErrorMessage = Galtetec.Core.Properties.Strings.ConnectionError;

			}
			catch (Exception e)
            {
                // A failing report is swallowed so that the connection error is still shown.
                try
                {
                    Mvx.Resolve<Galtetec.Core.Services.IReportService>().SendReport(e.Message, "CreateUser");
                }
                catch{}
                ErrorMessage = Galtetec.Core.Properties.Strings.ConnectionError;
			}
			finally
			{
				IsBusy = false;	
			}
		}

		

		/// <summary>
		/// False while busy. Otherwise Key must be exactly 5 or 6 digits and Name must be
		/// non-blank. "12345" passes; "1234" and "12 345" fail.
		/// </summary>
		public bool CanExecuteContinue
		{ 
			get { 
				if (IsBusy)
					return false;
				return System.Text.RegularExpressions.Regex.IsMatch(Key, @"^\d{5,6}$") && !string.IsNullOrWhiteSpace(Name);
			}	
		}
	}
}
