/*
 * A list of contact wrappers that carries a section key, filled from any sequence of items passed
 * to the constructor.
 */
using System.Collections.Generic;

namespace Galtetec.Core.ViewModels.Contacts
{
    public class ContactsGroup:List<IContactWrapper>
    {
        public string Key { get; set; }

        public ContactsGroup(string key, IEnumerable<IContactWrapper> items) : base(items)
        {
                Key = key;
        }
    }
}
