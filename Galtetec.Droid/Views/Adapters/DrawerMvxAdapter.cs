/*
 * Drawer list adapter that builds and binds each row through the MvvmCross base adapter. GetView
 * fetches the row's drawer icon view by id and returns the bound view as the base produced it.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Galtetec.Core.Helpers;

namespace Galtetec.Droid.Views.Adapters
{
    public class DrawerMvxAdapter : MvxAdapter
    {
        public DrawerMvxAdapter (Context context) : base(context) { }
        public DrawerMvxAdapter (Context context, IMvxAndroidBindingContext bindingContext) : base (context, bindingContext) { }
        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            // The base call inflates or reuses the row for templateId and binds it to the item at
            // position.
            var view = base.GetView(position, convertView, parent, templateId);
            ImageView icon = view.FindViewById<MvxImageView>(Resource.Id.ivDrawerIcon);

            return view;
        }
    }
}
