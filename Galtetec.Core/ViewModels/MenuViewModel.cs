/*
 * Holds one menu entry's state for binding: its section, a checked flag and a notification count.
 * The image it shows is picked from two resource names by the checked flag.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using Galtetec.Core.ViewModels.Base;

namespace Galtetec.Core.ViewModels
{
	public class MenuViewModel : BaseViewModel
	{
		private HomeViewModel.Section  m_Section;
		private bool _checked;
		private int _notificationsCounter;

		MvxSubscriptionToken _subscriptionToken;

		public HomeViewModel.Section Section
		{
			get { return m_Section; }
			set
			{
				m_Section = value;
				// Id is set to the section's numeric enum value on every assignment, so the two
				// never differ.
				Id = (int)m_Section;
				RaisePropertyChanged(() => Section);
			}
		}

		public string CheckedStateImageResource
		{
			get; set;
		}

		public string NormalStateImageResource
		{
			get; set;
		}

		public string ImageResource
		{
			get
			{
				if (Checked)
					return CheckedStateImageResource;

				return NormalStateImageResource;
			}
			set
			{
				// The assigned value is thrown away. Setting this only tells bindings to read the
				// getter's choice again.
				RaisePropertyChanged(() => ImageResource);
			}
		}

		public bool Checked
		{
			get
			{
				return _checked;
			}
			set
			{
				_checked = value;
				RaisePropertyChanged(() => Checked);
				// ImageResource is computed from Checked, so bindings must be told it changed too,
				// or the shown image stays on the old state.
				RaisePropertyChanged(() => ImageResource);
			}
		}

		public int NotificationsCounter
		{
			get
			{
				return _notificationsCounter;
			}
			set
			{
				_notificationsCounter = value;
				RaisePropertyChanged(() => NotificationsCounter);
			}
		}
	}
}
