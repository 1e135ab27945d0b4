/*
 * Base view model for the app's screens: it holds a bindable Id and Title, a close command that
 * closes the current view model, and a text source for localized strings. Each property setter
 * raises its change notification so bound views refresh.
 */
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Localization;


namespace Galtetec.Core.ViewModels.Base
{
	public class BaseViewModel : MvxViewModel
	{
		public static class Constants
		{
			public const string FavoritesFileName = "Favorites.txt";
			public const string RootFolderForResources = "GaltetecResources/Text";

			public const string GeneralNamespace = "Galtetec";
			public const string Shared = "Shared";
		}
		long m_Id;
		public long Id 
		{ 
			get { return m_Id; }
			set 
			{
				m_Id = value;
				RaisePropertyChanged(() => Id);
			}
		}

		string m_Title = string.Empty;
		public string Title 
		{ 
			get { return m_Title; }
			set 
			{
				m_Title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		MvxCommand _closeCommand;
		public System.Windows.Input.ICommand CloseCommand
		{
			get
			{
				// The command is created on first access and reused on every later access.
				_closeCommand = _closeCommand ?? new MvxCommand (DoCloseCommand);
				return _closeCommand;
			}
		}

		private void DoCloseCommand()
		{
			this.Close(this);
		}

		public BaseViewModel ()
		{

		}



		public IMvxLanguageBinder TextSource
		{
			get
			{
				// A new binder is built on each read, and it is keyed by the runtime type name, so
				// each subclass looks up its strings under its own name.
				return new MvxLanguageBinder(
					BaseViewModel.Constants.GeneralNamespace, 
					this.GetType().Name);
			}
		}

	}


}
