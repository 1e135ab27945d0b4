/*
 * A binding converter that turns true into Visible and false into Gone, so a hidden view also
 * gives up its space in the layout.
 */
using MvvmCross.Platform.Converters;
using Android.Views;
using System; 
using System.Globalization;

namespace Galtetec.Droid.Views.Converters
{
    public class BoolToViewStateConverter : MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == true)
                return ViewStates.Visible;
            else
                return ViewStates.Gone;
        }
    }
}
