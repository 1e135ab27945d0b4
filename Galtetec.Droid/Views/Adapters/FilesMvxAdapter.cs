/*
 * A swipe list adapter that draws every row with the taskitem_file layout, whatever template id
 * the caller asks for.
 */
using Android.Runtime;
using Android.Content;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Views;

namespace Galtetec.Droid.Views.Adapters
{
    public class FilesMvxAdapter : SwipeMvxAdapter
    {
		public FilesMvxAdapter(Context context) : base(context)
        {
        }

		public FilesMvxAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

		protected override View GetBindableView(View convertView, object source, int templateId)
        {
            // The incoming template id is thrown away, so every source object gets this one
            // layout.
            templateId = Resource.Layout.taskitem_file;
            return base.GetBindableView(convertView, source, templateId);
        }

    }
}
