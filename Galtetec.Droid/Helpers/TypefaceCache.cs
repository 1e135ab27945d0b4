/*
 * Holds custom fonts loaded from app assets. A single shared condensed typeface is set by
 * CreateTypeface, and GetTypeface returns null until that has run. TypefaceSpan applies a font
 * named by asset path and caches it in a static map, so each font file is loaded once per process.
 */
using Android.Content;
using Android.Graphics;
using Android.Text.Style;
using System.Collections.Generic;

namespace Galtetec.Droid.Helpers
{
    public static class TypefaceCache
    {
        static Typeface _typeface;

        public static void CreateTypeface(Context context)
        {
            _typeface = Typeface.CreateFromAsset(context.Assets, "fonts/RobotoCondensed-Regular.ttf");
        }

        public static Typeface GetTypeface()
        {
            return _typeface;
        }
    }

    public class TypefaceSpan : MetricAffectingSpan
    {
        static Dictionary<string, Typeface> _typefaceCache = new Dictionary<string, Typeface>(12);
        Typeface _typeface;

        /// <summary>
        /// A cached path reuses its typeface; otherwise the font is loaded through the application
        /// context's assets and stored.
        /// </summary>
        public TypefaceSpan(Context context, string typefaceName)
        {
            if (_typefaceCache.ContainsKey(typefaceName))
            {
                _typeface = _typefaceCache[typefaceName];
            }

            if (_typeface == null)
            {
                _typeface = Typeface.CreateFromAsset(context.ApplicationContext.Assets, typefaceName);
                _typefaceCache.Add(typefaceName, _typeface);
            }
        }

        /// <summary>
        /// Measuring and drawing both set the font and subpixel text, so measured widths match what
        /// is drawn.
        /// </summary>
        public override void UpdateMeasureState(Android.Text.TextPaint p)
        {
            p.SetTypeface(_typeface);
            p.Flags |= PaintFlags.SubpixelText;
        }

        public override void UpdateDrawState(Android.Text.TextPaint tp)
        {
            tp.SetTypeface(_typeface);
            tp.Flags |= PaintFlags.SubpixelText;
        }
    }

     
}
