using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace Galtetec.iPhone.ViewModels
{
    /// <summary>
    /// Base of the iPhone start screens: a busy flag and per-key validation results.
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

        /// <summary>
        /// Validation key to "is invalid", as the last Validate() left it.
        /// </summary>
        public Dictionary<string, bool> Errors { get; } = new Dictionary<string, bool>();

        protected virtual void Validate()
        {
        }

        protected void ValidateProperty(Func<bool> isInvalid, string key)
        {
            Errors[key] = isInvalid();
            RaisePropertyChanged(() => Errors);
        }
    }
}
