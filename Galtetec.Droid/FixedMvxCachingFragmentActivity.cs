/*
 * Shows fragments that an MvvmCross caching activity keeps by tag. Each call looks up the cached
 * info for the tag and asks whether a replace is needed. It then either reuses the cached fragment
 * with fresh arguments or instantiates a new one, swaps it into the container and commits
 * synchronously. The first tag shown is remembered in _firstFragmentTag. The generic subclass adds
 * a typed ViewModel over the base property.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Widget;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform;
using Android.Support.V4.App;
using MvvmCross.Droid.Shared.Fragments;

namespace Galtetec.Droid
{
    public class FixedMvxCachingFragmentActivity : MvxCachingFragmentActivity
    {
        /// <summary>
        /// ShowFragment sets this only while it is null or empty, so it keeps the tag of the first
        /// fragment that was committed.
        /// </summary>
        public string _firstFragmentTag;

        /// <summary>
        /// Replaces the fragment in contentId with the cached fragment for tag. The call does
        /// nothing when the replace mode says NoReplace, and throws if tag was never registered in
        /// the cache.
        /// </summary>
        protected override void ShowFragment(string tag, int contentId, Bundle bundle, bool forceAddToBackStack = false, bool forceReplaceFragment = false)
        {
            IMvxCachedFragmentInfo newFragmentInfo;
            FragmentCacheConfiguration.TryGetValue(tag, out newFragmentInfo);

            // currentInfo stays null when the container holds no fragment, and that null is what
            // ShouldReplaceCurrentFragment receives.
            IMvxCachedFragmentInfo currentInfo = null;
            var currentFragment = this.SupportFragmentManager.FindFragmentById(contentId);
            if (currentFragment != null)
                FragmentCacheConfiguration.TryGetValue(currentFragment.Tag, out currentInfo);

            if (newFragmentInfo == null)
                throw new MvxException(string.Format("Could not find tag: {0} in cache, you need to register it first.", tag));

            // forceReplaceFragment skips the comparison, so both the fragment and its view model
            // are rebuilt.
            var replaceMode = FragmentReplaceMode.ReplaceFragmentAndViewModel;
            if (!forceReplaceFragment)
                replaceMode = ShouldReplaceCurrentFragment(newFragmentInfo, currentInfo, bundle);

            if (replaceMode == FragmentReplaceMode.NoReplace)
                return;

            var fragmentTransaction = this.SupportFragmentManager.BeginTransaction();

            OnBeforeFragmentChanging(newFragmentInfo, fragmentTransaction);

            // Only support using the current view model, and creating new ones.
            // Trying to use old ones with other view models can have strange behaviors
            // and is only a bodge to an incomplete MvvmCross Core for multiple Presenters

            newFragmentInfo.ContentId = contentId;

            // Reuse path: the cached instance is kept, and its Arguments are cleared before the
            // new bundle is copied in, so no keys from an earlier bundle remain.
            if (newFragmentInfo.CachedFragment != null && replaceMode == FragmentReplaceMode.ReplaceFragment)
            {
                ((global::Android.Support.V4.App.Fragment)newFragmentInfo.CachedFragment).Arguments.Clear();
                ((global::Android.Support.V4.App.Fragment)newFragmentInfo.CachedFragment).Arguments.PutAll(bundle);
            }
            else
            {
                // In any other mode, or when nothing is cached yet, a fresh fragment is created
                // from its Java class name with bundle as its arguments, and it is stored in the
                // cache.
                newFragmentInfo.CachedFragment = global::Android.Support.V4.App.Fragment.Instantiate(this, FragmentJavaName(newFragmentInfo.FragmentType), bundle) as IMvxFragmentView;
                OnFragmentCreated(newFragmentInfo, fragmentTransaction);
            }

            // After this assignment currentFragment is the new fragment, so the back-stack test
            // below checks it and not the one previously in the container.
            currentFragment = newFragmentInfo.CachedFragment as Android.Support.V4.App.Fragment;
            fragmentTransaction.Replace(newFragmentInfo.ContentId,
                newFragmentInfo.CachedFragment as Android.Support.V4.App.Fragment,
                newFragmentInfo.Tag);

            if (replaceMode == FragmentReplaceMode.ReplaceFragmentAndViewModel)
            {
                // The return value of GetAndClear is unused; the call runs only when the view
                // model is being replaced as well.
                Mvx.GetSingleton<IMvxMultipleViewModelCache>()
                    .GetAndClear(newFragmentInfo.ViewModelType, GetTagFromFragment(newFragmentInfo.CachedFragment as Android.Support.V4.App.Fragment));
            }

            if (string.IsNullOrEmpty(_firstFragmentTag))
            {
                _firstFragmentTag = newFragmentInfo.Tag;
            }

            // Example: with AddToBackStack false, the transaction joins the back stack only when
            // forceAddToBackStack is true.
            if ((currentFragment != null && newFragmentInfo.AddToBackStack) || forceAddToBackStack)
                fragmentTransaction.AddToBackStack(newFragmentInfo.Tag);

            OnFragmentChanging(newFragmentInfo, fragmentTransaction);

            fragmentTransaction.Commit();
            // Running pending transactions right after Commit makes the replace take effect before
            // OnFragmentChanged runs.
            this.SupportFragmentManager.ExecutePendingTransactions();
            OnFragmentChanged(newFragmentInfo);
        }
    }

    public abstract class FixedMvxCachingFragmentActivity<TViewModel>
        : FixedMvxCachingFragmentActivity
            , IMvxAndroidView<TViewModel> where TViewModel : class, MvvmCross.Core.ViewModels.IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            // The direct cast throws InvalidCastException if the base ViewModel holds another
            // type.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
