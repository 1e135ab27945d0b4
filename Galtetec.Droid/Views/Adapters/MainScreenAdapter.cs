/*
 * Adapter without data binding that shows a fixed array of MainDrawerItem entries, one
 * label-and-icon row each. Row ids are the positions and Count is the array length. GetView reuses
 * convertView when it is given one and inflates a new row otherwise.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using Android.App;

namespace Galtetec.Droid.Views.Adapters
{
    public class MainScreenAdapter : BaseAdapter<MainDrawerItem>
    {
        MainDrawerItem[] items;
        Activity context;

        public MainScreenAdapter(MvxFragmentActivity context, MainDrawerItem[] items)
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The position doubles as the row id, since the array does not change after construction.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override MainDrawerItem this[int position] => items[position];
        public override int Count => items.Length;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.MainDrawer_List_Item, null);
            }
            // Text and icon are set on every call, so a recycled view never keeps the previous
            // row's content.
            view.FindViewById<TextView>(Resource.Id.tvDrawerMenuName).Text = items[position].Text;
            view.FindViewById<ImageView>(Resource.Id.ivIcon).SetImageResource(items[position].IconId);

            return view;
        }

    }
}
