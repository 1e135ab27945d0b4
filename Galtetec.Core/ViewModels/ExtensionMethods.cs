/*
 * Formats an int as file-size text through FileSizeFormatProvider's fs format.
 */
namespace Galtetec.Core.ViewModels
{
    public static class ExtensionMethods
    {
        public static string ToFileSize(this int l)
        {
            return string.Format(new FileSizeFormatProvider(), "{0:fs}", l);
        }
    }
}
