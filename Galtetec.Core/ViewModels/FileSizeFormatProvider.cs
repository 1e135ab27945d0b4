using System;

namespace Galtetec.Core.ViewModels
{
    /// <summary>
    /// Formats a byte count for the "fs" format as B, KB, MB or GB with one decimal.
    /// </summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB" };

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            double size = Convert.ToDouble(arg);
            int unit = 0;
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format("{0:0.#} {1}", size, Units[unit]);
        }
    }
}
