using System;
using MvvmCross.Core.ViewModels;

namespace Galtetec.iPhone.ViewModels
{
    /// <summary>
    /// Base of the iPhone start screens: a busy flag and the validation hooks they call.
    /// </summary>
    public class ViewModelBase : MvxViewModel
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        protected virtual void Validate()
        {
        }

        protected void ValidateProperty(Func<bool> isInvalid, string key)
        {
        }
    }
}
