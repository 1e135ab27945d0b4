/*
 * Shows Android dialogs on behalf of shared code: a plain message, a yes/no question and a
 * one-line text prompt. Each method first resolves MvvmCross's current top activity. If there is
 * none, it returns without showing anything, so a call made while no activity is visible is
 * dropped instead of failing. Callbacks run only when the matching button is pressed.
 */
using System;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using Galtetec.Core.Services;

namespace Galtetec.Droid.Services
{
    internal class DroidAlertDialogService : IAlertDialogService
    {
        public void ShowAlert(string title, string message)
        {
            var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            if (top == null || top.Activity == null)
                return;

            new AlertDialog.Builder(top.Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("OK", (sender, args) => { })
                .Show();
        }

        public void ShowYesNoDialog(string title, string message, Action yesAction)
        {
            var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            if (top == null || top.Activity == null)
                return;

            new AlertDialog.Builder(top.Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(Resource.String.yes, (sender, args) => { yesAction(); })
                .SetNegativeButton(Resource.String.no, (sender, args) => { })
                .Show();
        }

        public void ShowEditTextDialog(string title, Action<string> action)
        {
            var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            if (top == null || top.Activity == null)
                return;

            var builder = new AlertDialog.Builder(top.Activity);
            builder.SetTitle(title);

            var input = new EditText(top.Activity);
            builder.SetView(input);
            input.SetSingleLine(true);
            // Limits input to one line of text with sentence capitalisation and autocomplete
            // suggestions.
            input.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagAutoComplete;

            // input.Text is read at click time, so the callback gets the text as it stands when OK
            // is pressed.
            builder.SetPositiveButton("OK", (o, eventArgs) => { action(input.Text); });
            builder.SetNegativeButton(Resource.String.cancel, (o, eventArgs) => { });

            var dialog = builder.Create();

            // Keeps OK in step with the text: "  " leaves it disabled and "a" enables it.
            input.TextChanged += (o, eventArgs) =>
            {
                dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrWhiteSpace(input.Text);
            };
            // Forces the soft keyboard visible whenever the field gains or loses focus.
            input.FocusChange += (o, eventArgs) =>
            {
                dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            };

            dialog.Show();
            // The button exists once the dialog is shown; it starts disabled for the empty text.
            dialog.GetButton((int)DialogButtonType.Positive).Enabled = false;
        }
    }
}
