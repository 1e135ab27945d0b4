/*
 * Confirms a phone by code. Init receives the id and phone, the user enters a 5 or 6 digit code,
 * and Continue calls Verify on IGaltetecService. On success the returned token initialises the
 * sync service, a sync that loads tags runs, push is registered and HomeViewModel replaces this
 * screen. A 401 becomes WrongCode and any other failure becomes ConnectionError.
 */
using System;
using Galtetec.iPhone.ViewModels;
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Services;
using MvvmCross.Platform;
using System.Net.Http;

namespace Galtetec.Core.ViewModels.Touch
{
	public class VerifyViewModel : ViewModelBase
	{
		private readonly IGaltetecService _service;
		private string _key;
		private string _errorMessage = Galtetec.Core.Properties.Strings.AccessCodeSent;
		private MvvmCross.Core.ViewModels.MvxCommand _continueCommand;
		private bool _canExecuteContinue;
		private ISyncService _syncService;
		
		/// <summary>
		/// Phone must not be null because of TrimStart. The message shows the number without its
		/// leading plus.
		/// </summary>
		public void Init(string id, string phone)
		{
			Id = id;
			Phone = phone;
            ErrorMessage = string.Format (Galtetec.Core.Properties.Strings.AccessCodeSentWithNumber, Phone.TrimStart('+'));
		}

		public VerifyViewModel()
		{
			_service = Mvx.Resolve<IGaltetecService>();
			_syncService = Mvx.Resolve<ISyncService>();

		}
		
		public string Id { get; set; }
		
		public string Phone { get; set; }

		/// <summary>
		/// Only a WrongCode message is cleared on edit, so the code-sent notice stays while the
		/// user types.
		/// </summary>
		public string Key
		{
			get { return _key; }
			set
			{
				_key = value;
				if (ErrorMessage == Galtetec.Core.Properties.Strings.WrongCode)
					ErrorMessage = "";
				Validate();

				RaisePropertyChanged("Key");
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

		public System.Windows.Input.ICommand ContinueCommand{
			get
			{
				_continueCommand = _continueCommand ?? new MvvmCross.Core.ViewModels.MvxCommand(DoContinueCommand);
				return _continueCommand;
			}
		}
		
		private async void DoContinueCommand()
		{
			IsBusy = true;

			try
			{
				var verificationModel = await _service.Verify(Id, Key);
				await _syncService.InitMe(verificationModel.result.token);
				// Awaited before HomeViewModel is shown, so a sync failure lands in a catch and
				// keeps the user on this screen.
				await _syncService.Sync(isFull:false, isLoadTags:true);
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
			catch(Exception ex)
			{
				ErrorMessage = Galtetec.Core.Properties.Strings.ConnectionError;
			}
			finally
			{
				IsBusy = false;	
			}
		}
		
		protected override void Validate()
		{
			// The same rule as CanExecuteContinue: 5 or 6 digits with no spaces.
			ValidateProperty(() => string.IsNullOrEmpty(Key) || !System.Text.RegularExpressions.Regex.IsMatch(Key, @"^\d{5,6}$"), "KeyValidation");
			base.Validate();
		}

		/// <summary>
		/// Key starts null, and the empty check keeps null away from Regex.IsMatch, which throws on
		/// null input.
		/// </summary>
		public bool CanExecuteContinue
		{ 
			get { 
				if (IsBusy)
					return false;
				return !string.IsNullOrEmpty(Key) && System.Text.RegularExpressions.Regex.IsMatch(Key, @"^\d{5,6}$");
			}	
		}
	}
}
