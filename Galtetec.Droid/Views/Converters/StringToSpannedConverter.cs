/*
 * A binding converter that parses the bound string as HTML into styled text, so markup in
 * view-model strings shows as formatting.
 */
using MvvmCross.Platform.Converters;
using Android.Text;
using System; 
using System.Globalization;

namespace Galtetec.Droid.Views.Converters
{
    public class StringToSpannedConverter : MvxValueConverter<string, ISpanned>
    {
        protected override ISpanned Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return Html.FromHtml(value);
        }
    }
}
