using Android.Content;
using Android.Text;
using Android.Text.Util;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Java.Util.Regex;


namespace Galtetec.Droid.Controls
{
    /// <summary>
    /// Text view that runs Linkify over each new text it is given.
    /// </summary>
    public class CustomLinkedTextView : Android.Support.V7.Widget.AppCompatTextView
    {
        private string _text = "";

        public CustomLinkedTextView(Context context) : base(context)
        {
        }      
        public CustomLinkedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            AfterTextChanged += CustomLinkedTextView_AfterTextChanged;
        }

        private void CustomLinkedTextView_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
          
        }

        public CustomLinkedTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override void SetText(ICharSequence text, BufferType type)
        {
            base.SetText(text, type);

            // Linkify sets the linked text back through this method; _text holds the text while
            // it runs, so that inner call skips it. Setting the same text again links it again.
            if (_text != null && text != null && !_text.Equals(text.ToString()))
            {
                _text = text.ToString();

                var pattern = Pattern.Compile("\\d+");
                var myMatchFilter = new MyMatchFilter();

                // The mask form removes the URL spans already there, so it runs before the phone
                // links are added.
                Linkify.AddLinks(this, MatchOptions.EmailAddresses | MatchOptions.WebUrls | MatchOptions.MapAddresses);

                Linkify.AddLinks(this, pattern, "tel://", myMatchFilter,
                    new MyTransformFilter());

                _text = "";
            }
        }
        protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);

        }
    }

    /// <summary>
    /// Accepts every match, so no digit run is filtered out.
    /// </summary>
    class MyMatchFilter : Java.Lang.Object, Linkify.IMatchFilter
    {
        public bool AcceptMatch(ICharSequence s, int start, int end)
        {
            return true;
        }       
    }

    /// <summary>
    /// Leaves the matched text unchanged, and Linkify adds the scheme in front.
    /// </summary>
    class MyTransformFilter : Java.Lang.Object, Linkify.ITransformFilter
    {
        public string TransformUrl(Matcher match, string url)
        {
            return url;
        }
    }
}
