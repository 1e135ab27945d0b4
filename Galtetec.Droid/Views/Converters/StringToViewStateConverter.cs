/*
 * A binding converter that shows a view only when its bound string has text. Null and empty give
 * Gone; any other string, even whitespace, gives Visible.
 */
using MvvmCross.Platform.Converters;
using Android.Views;
using System;
using System.Globalization;

namespace Galtetec.Droid.Views.Converters
{
    public class StringToViewStateConverter : MvxValueConverter<string, ViewStates>
    {
        protected override ViewStates Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Treating null as empty keeps the Length check from throwing.
            value = value ?? "";
            if (value.Length > 0)
                return ViewStates.Visible;
            else
                return ViewStates.Gone;
        }
    }
}
