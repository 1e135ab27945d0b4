/*
 * Exposes one command that navigates to LoginViewModel through MvvmCross view-model navigation.
 */
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class StartViewModel : MvxViewModel
    {
        private MvxCommand _startCommand;
        public MvxCommand StartCommand
        {
            get
            {
                // The command is created on first access and reused on later reads.
                _startCommand = _startCommand ?? new MvxCommand(() =>
                {
                    ShowViewModel<LoginViewModel>();
                });
                return _startCommand;
            }
        }
    }
}
