/*
 * Login screen for LoginViewModel. Once the view model is set, it inflates the layout, routes
 * clicks and focus on the country field to DoSelectCountryCommand, and renders the agreement
 * message as clickable HTML links. A PropertyChanged handler then keeps focus, the country
 * styling, and the agreement visibility in step with IsBusy, Country and AgreementMessage.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Galtetec.Core.ViewModels;
using MvvmCross.Droid.Views;
using Android.Views;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Content;

namespace Galtetec.Droid
{
    [Activity(Label = "Galtetec",
              Theme = "@android:style/Theme.NoTitleBar",
              ScreenOrientation = ScreenOrientation.Portrait,
              Icon = "@drawable/icon")]
    public class LoginView : MvxActivity
    {
        TextView    _tvAgreement;

        /// <summary>
        /// Hides the base property so callers get the typed view model; the cast fails if another
        /// view model type was set.
        /// </summary>
        public new LoginViewModel ViewModel
        {
            get { return (LoginViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Layout inflation happens here rather than in OnCreate, so every FindViewById in this
        /// class depends on this having run first.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView (Resource.Layout.View_Login);

            var tvCountry = FindViewById<TextView>(Resource.Id.tvCountry);
            tvCountry.Click += TvOnClick;
            // Moving focus onto the country field opens selection too, not only a tap.
            tvCountry.FocusChange += TvOnFocusChange;

            _tvAgreement = FindViewById<TextView>(Resource.Id.tvAgreement);
            // LinkMovementMethod makes links inside the HTML respond to taps.
            _tvAgreement.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            _tvAgreement.SetLinkTextColor(new Color(136, 193, 52));

            if (ViewModel.AgreementMessage != "")
            {
                // API 24 added the flags overload; older devices use the single-argument form.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    _tvAgreement.TextFormatted = Html.FromHtml(ViewModel.AgreementMessage, FromHtmlOptions.ModeLegacy);
                }
                else
                {
                    _tvAgreement.TextFormatted = Html.FromHtml(ViewModel.AgreementMessage);
                }

                _tvAgreement.Visibility = ViewStates.Visible;
            }
            else
            {
                _tvAgreement.Visibility = ViewStates.Gone;
            }

            // When AgreementMessage changes later, only visibility is updated; the HTML text set
            // above is not re-rendered.
            this.ViewModel.PropertyChanged += (sender, args) => {

                if (args.PropertyName == "IsBusy")
                {
                    // Runs on any IsBusy change, moving focus to the container so no input field
                    // stays focused.
                    FindViewById<LinearLayout>(Resource.Id.mLlLogin).RequestFocus();
                }

                if (args.PropertyName == "Country")
                {
                    UpdateCountry();
                }

                if (args.PropertyName == "AgreementMessage")
                {
                    if (ViewModel.AgreementMessage != "")
                    {
                        _tvAgreement.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _tvAgreement.Visibility = ViewStates.Gone;
                    }
                }
            };

            UpdateCountry ();

            // Clearing then requesting focus leaves the phone field focused when the view is first
            // built.
            var etPhone = FindViewById<EditText>(Resource.Id.etPhone);
            etPhone.ClearFocus();
            etPhone.RequestFocus();
        }

        void TvOnFocusChange(object sender, View.FocusChangeEventArgs focusChangeEventArgs) {
            if (focusChangeEventArgs.HasFocus)
            {
                ViewModel.DoSelectCountryCommand();
            }
        }

        void TvOnClick(object sender, EventArgs eventArgs) {
            ViewModel.DoSelectCountryCommand();
        }

        private void HideKeyboard()
        {
            View view = this.CurrentFocus;
            if (view != null)
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
                // Uses the focused view's window token; when nothing has focus, nothing is hidden.
                imm.HideSoftInputFromInputMethod(view.WindowToken, HideSoftInputFlags.None);
            }
        }

        public void ShowKeyboard(View pView)
        {
            pView.RequestFocus();
            InputMethodManager imm = GetSystemService(Context.InputMethodService) as InputMethodManager;
            // The forced show is followed by a toggle with ImplicitOnly.
            imm.ShowSoftInput(pView, ShowFlags.Forced);
            imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Works only because base.OnCreate has already set the view model and the layout by
            // this point.
            FindViewById<EditText>(Resource.Id.etPhone).RequestFocus();

        }

        /// <summary>
        /// Re-styles whatever text the country view holds at call time, underlining it and tinting
        /// it green across its full length. For example, text of 6 characters gets spans over 0 to
        /// 6.
        /// </summary>
        void UpdateCountry () {
            var tv = FindViewById<TextView>(Resource.Id.tvCountry);
            var ss = new SpannableString(tv.Text);
            ss.SetSpan(new UnderlineSpan(), 0, tv.Text.Length, 0);
            ss.SetSpan(new ForegroundColorSpan(new Color(131, 189, 86)), 0, tv.Text.Length, SpanTypes.InclusiveExclusive);
            tv.TextFormatted = ss;
        }
    }
}
