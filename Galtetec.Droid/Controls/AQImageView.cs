/*
 * Shows a remote image through the AQuery library, with a drawable resource id as the fallback.
 * The fallback id starts as the layout's android:src value and can then be replaced by an id or by
 * a drawable name. The URL setter reads the fallback at the moment it runs, so set the fallback
 * before the URL.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Graphics.Drawables;
using Android.App;
using Android.Runtime;
using Android.OS;

namespace Galtetec.Droid.Controls
{
    internal class AQImageView : ImageView
    {
        private readonly Com.Androidquery.AQuery aQuery;

        private int _defaultSource;
        private string _imageUrl;

        public AQImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
          
            aQuery = new Com.Androidquery.AQuery(this);
          
            // Reads android:src as a resource id, or 0 when the layout gives none.
            _defaultSource = attrs.GetAttributeResourceValue("http://schemas.android.com/apk/res/android", "src", 0);
        }

        public int FallbackResource
        {
            set { _defaultSource = value; }
            get { return _defaultSource; }
        }

        public string DefaultAvatar
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // GetIdentifier gives 0 for a name with no matching drawable, and that 0
                        // becomes the fallback.
                        _defaultSource = Resources.GetIdentifier(value, "drawable", Context.PackageName);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
                 
        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value;
                if (!string.IsNullOrEmpty(_imageUrl))
                {
                    // Memory and file caching are both on, 0 asks for no target width, and the
                    // fallback id in effect now is passed along.
                    aQuery.Image(_imageUrl, true, true, 0, _defaultSource);
                }
                else
                {
                    this.SetImageResource(_defaultSource);
                }
            }
        }     
    }
}
