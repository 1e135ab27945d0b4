/*
 * An MvvmCross fragments presenter that lets registered hosts take over navigation for chosen
 * view-model types. For both activity and fragment requests, it first looks up a host by the
 * requested view-model type. If a host exists and its Show returns true, the request is finished
 * there; otherwise the base presenter shows it. Activities started here slide in from the right
 * while the current one slides out to the left.
 */
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Presenter;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Galtetec.Droid.Helpers
{
    public class CustomPresenter : MvxFragmentsPresenter, ICustomPresenter
    {
        private Dictionary<Type, IFragmentHost> _hosts = new Dictionary<Type, IFragmentHost>();

        public CustomPresenter(IEnumerable<Assembly> AndroidViewAssemblies) : base(AndroidViewAssemblies)
        {
        }

        protected override void ShowActivity(MvxViewModelRequest request, MvxViewModelRequest fragmentRequest = null)
        {
            IFragmentHost host;
            // A host that returns false from Show passes the request on to the default handling.
            if (_hosts.TryGetValue(request.ViewModelType, out host) && host.Show(request))
            {
                return;
            }
            base.ShowActivity(request, fragmentRequest);
        }

        protected override void ShowFragment(MvxViewModelRequest request)
        {
            IFragmentHost host;
            if (_hosts.TryGetValue(request.ViewModelType, out host) && host.Show(request))
            {
                return;
            }

            base.ShowFragment(request);
        }

        protected override void Show(Intent intent)
        {
            // The transition must be set right after StartActivity to apply to this launch.
            base.Activity.StartActivity(intent);
            base.Activity.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
        }

        protected override Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            return base.CreateIntentForRequest(request);
        }

        public void Register(Type viewModelType, IFragmentHost host)
        {
            // Each view-model type has at most one host; registering the same type again replaces
            // the earlier host.
            _hosts[viewModelType] = host;
        }
    }
}
