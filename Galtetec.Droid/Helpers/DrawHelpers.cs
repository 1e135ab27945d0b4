/*
 * Builds drawables that put a white text label over a background drawable. Each method draws into
 * a new ARGB bitmap of the given size and returns a LayerDrawable with the background under that
 * bitmap. The text uses the typeface held by TypefaceCache, so it must be created first for that
 * font to apply.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using MvvmCross.Platform.UI;

namespace Galtetec.Droid.Helpers
{
    internal static class DrawHelpers
    {
        public static Drawable CreateIcon(Drawable backgroundImage, string text, int width, int height)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            Paint paint = new Paint();
            paint.TextAlign = Paint.Align.Center;
            paint.TextSize = 48f;
            paint.Color = Color.Orange;
            paint.Color = Color.White;
            paint.SetStyle(Paint.Style.Fill);
            paint.SetTypeface(TypefaceCache.GetTypeface());

            // The background is drawn onto the bitmap at whatever bounds it already has, and it is
            // also the lower layer of the result.
            backgroundImage.Draw(canvas);
                     
            Rect bounds = new Rect();
            paint.GetTextBounds(text, 0, text.Length, bounds);
            // The text is centred across the width, with its baseline 16 px below the middle;
            // integer division means height 96 gives a baseline of 64.
            canvas.DrawText(text, (float)(width / 2), (float)(height / 2 + 16), paint);

            return new LayerDrawable(new[]{backgroundImage, new BitmapDrawable(bitmap) });
        }

        public static Drawable CreateMarkerIcon(Drawable backgroundImage, string text, int width, int height)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            Paint paint = new Paint();
            paint.TextAlign = Paint.Align.Center;
            paint.TextSize = 64;
            paint.Color = Color.Orange;

            // An orange rounded box fills the lower half, inset 8 px at the sides and 4 px at the
            // bottom, with corner radius height/4; width 100 and height 120 give (8,60)-(92,116)
            // with radius 30.
            RectF outerRect = new RectF(new Rect(8, height / 2, canvas.Width - 8, canvas.Height - 4));
            canvas.DrawRoundRect(outerRect, (float)(height / 4), (float)(height / 4), paint);
                         
            paint.Color = Color.White;
            paint.SetStyle(Paint.Style.Fill);
            paint.SetTypeface(TypefaceCache.GetTypeface());
            backgroundImage.Draw(canvas);
                      
            // The white text is centred, with its baseline 12 px above the bottom (108 for height
            // 120), inside the orange box.
            canvas.DrawText(text  , (float)(width / 2), (float)(height - 12), paint);

            return new LayerDrawable(new[] { backgroundImage, new BitmapDrawable(bitmap) });
        }
    }
}
