/*
 * Builds the country picker's data from a JSON country list that is deserialized once and shared
 * by all instances. Each instance makes a flat list sorted by name, and a list of sections keyed
 * by first letter with countries sorted inside each section. Choosing a country, either by setting
 * SelectedItem or by calling DoSelectCommand, publishes a CountryChangedMessage and then closes
 * the view model.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using MvvmCross.Platform;
using Galtetec.Core.Models;
using Galtetec.Core.Services;
using System.Linq;
using Galtetec.Core.Properties;
using System.Collections.Generic;
using MvvmCross.Plugins.Messenger;

namespace Galtetec.Core.ViewModels.Contacts
{
    public class ContriesList
    {
        public List<Country> countries;
    }

    public class CountriesViewModel : MvxViewModel
    {
        /// <summary>
        /// A static initializer, so the JSON is parsed once, when the type is first used, and every
        /// instance reads the same list.
        /// </summary>
        public static List<Country> CountriesDictionary = JsonConvert.DeserializeObject<List<Country>>(Strings.Countries);

        public CountriesViewModel()
        {
            Countries = CountriesDictionary.OrderBy(c => c.Name).ToList();

            // Sections are keyed by the first character of the name, so "Spain" and "Sweden" both
            // go under "S"; sections are ordered by key and the countries inside each by name.
            GroupedList = CountriesDictionary.GroupBy(c => c.Name[0].ToString()).Select(g =>
                {
                    return new CountriesGroup(g.Key.ToString(), g.Select(c =>
                        {
                            // The sections hold new Country objects copied from the shared list,
                            // so they are separate instances from the ones in Countries.
                            return new Country(c.Name, c.Code, c.CallingCode);
                        }).OrderBy(c => c.Name));
                }).OrderBy(g => g.Key).ToList();

            _messenger = Mvx.Resolve<IMvxMessenger>();
        }

        private List<CountriesGroup> _groupedList = new List<CountriesGroup>();
        public List<CountriesGroup> GroupedList
        {
            get { return _groupedList; }
            set { _groupedList = value; }
        }

        private List<Country> _countries;
        public List<Country> Countries
        {
            get { return _countries; }
            set
            {
                _countries = value;
                RaisePropertyChanged(() => Countries);
            }
        }

        private Country _selectedItem;
        public Country SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);

                // Every assignment publishes the new value and closes the view, even when the same
                // country is assigned again.
                Mvx.Resolve<IMvxMessenger>().Publish(new CountryChangedMessage(this, _selectedItem));

                Close(this);
            }
        }

        private IMvxMessenger _messenger;

        /// <summary>
        /// Sets the field, not SelectedItem, whose setter would publish and close a second time.
        /// </summary>
        public void DoSelectCommand(Country country)
        {
            _selectedItem = country;
            
            _messenger.Publish(new CountryChangedMessage(this, SelectedItem));

            Close(this);
        }

        /// <summary>
        /// A parameterless overload that closes this view model through the base Close(this).
        /// </summary>
        public void Close()
        {
            Close(this);
        }
    }
}
