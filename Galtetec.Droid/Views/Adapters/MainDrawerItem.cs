/*
 * Pairs a drawer entry's label text with its icon resource id. The constructor sets both, and
 * MainScreenAdapter reads them.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Galtetec.Droid.Views.Adapters
{
    public class MainDrawerItem
    {
        public string Text;
        public int IconId;
        public MainDrawerItem(string text, int iconId)
        {
            Text = text;
            IconId = iconId;
        }
    }
}
