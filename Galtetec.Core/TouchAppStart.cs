/*
 * Chooses the first screen for the touch start: like CustomAppStart it shows HomeViewModel when
 * GaltetecSingletone.Token is set, but RegisterViewModel otherwise.
 */
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Touch;
using MvvmCross.Core.ViewModels;

namespace Galtetec.Core
{
    public class TouchAppStart : MvxNavigatingObject, ITouchAppStart, IMvxAppStart
    {
        public TouchAppStart()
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
                ShowViewModel<RegisterViewModel>();
            }
        }
    }
}
