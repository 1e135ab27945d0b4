/*
 * Chooses the first screen: HomeViewModel when GaltetecSingletone.Token holds a restored session,
 * otherwise StartViewModel, so App.Initialize must settle the token before Start runs.
 */
using Galtetec.Core.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Galtetec.Core
{
    public class CustomAppStart : MvxNavigatingObject, IMvxAppStart
    {
        public CustomAppStart()
        {
        }

        public void Start(object hint = null)
        {
            if (GaltetecSingletone.Token != null)
            {
                ShowViewModel<HomeViewModel>();
            }
            else
            {
                ShowViewModel<StartViewModel>();
            }
        }
    }
}
