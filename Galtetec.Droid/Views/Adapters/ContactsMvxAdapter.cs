/*
 * List adapter for contacts that shows each row in one of three layouts and applies a shared
 * typeface to the row's text views. GetItemViewType and GetBindableView apply the same ordered
 * test to an IContactWrapper. The first case is an outgoing request or an unregistered contact,
 * the second is an incoming request, and the third is everything else. Because both methods use
 * the same order, recycled views come back with the layout their type number stands for.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Galtetec.Core.ViewModels.Contacts;
using static Android.Views.View;
using Galtetec.Droid.Helpers;

namespace Galtetec.Droid.Views.Adapters
{
    public class ContactsMvxAdapter : SwipeMvxAdapter
    {
        public ContactsMvxAdapter(Context context) : base(context) { }
        public ContactsMvxAdapter (Context context, MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext bindingContext) : base(context, bindingContext) { }
        /// <summary>
        /// Returns 1 for an outgoing request or an unregistered contact. This is tested first, so
        /// an unregistered contact with an incoming request still gets 1. Returns 2 for an incoming
        /// request, and 0 for any other contact or a source that is not a contact wrapper. Every
        /// value must stay below ViewTypeCount of 3.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var itemSource = GetRawItem(position);
	        if (itemSource is IContactWrapper item)
	        {
	            if (item.Contact.request == Core.Models.RequestType.Outgoing || !item.IsRegistered) return 1;
	            else if (item.Contact.request == Core.Models.RequestType.Incoming) return 2;
	            else return 0;
            }
            return 0;
        }

        public override int ViewTypeCount => 3;

        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            // A source that is not an IContactWrapper keeps the templateId passed in.
            var item = source as IContactWrapper;
            if (item != null)
            {
                if (item.Contact.request == Core.Models.RequestType.Outgoing || !item.IsRegistered) templateId = Resource.Layout.ContactsSended_List_Item;
                else if (item.Contact.request == Core.Models.RequestType.Incoming) templateId = Resource.Layout.ContactsRequest_List_Item;
                else templateId = Resource.Layout.Contacts_List_Item;
            }

            View myView = null;
            try
            {
                // Binding happens before the typeface pass, so the lookups search the chosen
                // layout. An id missing from that layout returns null and is skipped. Only the
                // login field is set bold; the other fields are normal.
                myView = base.GetBindableView(convertView, source, templateId);
                TextView tv = myView.FindViewById<TextView>(Resource.Id.tvFirstNameContact);
                if (tv != null) tv.SetTypeface(TypefaceCache.GetTypeface(), Android.Graphics.TypefaceStyle.Normal);
                tv = myView.FindViewById<TextView>(Resource.Id.tvLogin);
                if (tv != null) tv.SetTypeface(TypefaceCache.GetTypeface(), Android.Graphics.TypefaceStyle.Bold);
                tv = myView.FindViewById<TextView>(Resource.Id.tvSutContact);
                if (tv != null) tv.SetTypeface(TypefaceCache.GetTypeface(), Android.Graphics.TypefaceStyle.Normal);
                tv = myView.FindViewById<TextView>(Resource.Id.tvJotContact);
                if (tv != null) tv.SetTypeface(TypefaceCache.GetTypeface(), Android.Graphics.TypefaceStyle.Normal);
                tv = myView.FindViewById<TextView>(Resource.Id.tvConfirm);
                if (tv != null) tv.SetTypeface(TypefaceCache.GetTypeface(), Android.Graphics.TypefaceStyle.Normal);
                tv = myView.FindViewById<TextView>(Resource.Id.tvDNew);
                if (tv != null) tv.SetTypeface(TypefaceCache.GetTypeface(), Android.Graphics.TypefaceStyle.Normal);
                return myView;
            }
            catch (Exception ex)
            {
                // A failure is written to the console, and the method returns whatever view it
                // had. That view is null if the base binding threw.
                Console.WriteLine(ex);
            }
            return myView;
        }
    }
}
