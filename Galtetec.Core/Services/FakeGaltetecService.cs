/*
 * Generates random sample profiles and blank contacts. The constructor calls CreateProfiles once
 * for 100 entries and keeps them, so GetProfilesList returns that same list on every call, while
 * GetContacts builds a new list each time. Profile fields combine random picks from the three
 * string pools below with a random phone number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


using Galtetec.Core.Models;

namespace Galtetec.Core.Services
{
	public class FakeGaltetecService
	{

		
		private List<string> _emails = new List<string> 
		{
			"LongName", "best","cool","m.","a","bmw",""
		};
		private List<string> _names = new List<string> 
		{
			"Вася", "Петя","Коля","Миша","Евгений","Толя", "Николай Петрович",""
		};
		private List<string> _avatars = new List<string>
		{
			"media/avatars/sample01_3.jpg", 
			"media/avatars/sample02.jpg", 
			"media/avatars/sample03.jpg",
			"media/avatars/sample04.jpg",
			"media/avatars/sample05_1.jpg", 
			"media/avatars/sample06_min.jpg", 
			"media/avatars/sample07.jpg", 
			"media/avatars/sample08.jpg", 
			"media/avatars/sample09.jpg", 
			"media/avatars/sample10_min.jpg", 
			"media/avatars/sample11_min.jpg",
			"media/avatars/sample12_2.jpg",
			"media/avatars/sample13.jpg",
			"media/avatars/sample14.jpg",
			"media/avatars/sample15.jpg",
			"media/avatars/sample16_min.jpg",
			"media/avatars/sample17_min.jpg",
			"media/avatars/sample18_min_26.jpg",
			"media/avatars/sample19_min_1.jpg",
			"media/avatars/sample20.jpg",
			"media/avatars/sample21.jpg",
			"media/avatars/sample22_1.jpg",
			"media/avatars/sample23.jpg",
			"media/avatars/sample24_1.jpg",
			"media/avatars/sample25_min.jpg"
		};

		private List<ProfileModel >_profiles;

		List<ProfileModel> CreateProfiles(int count)
		{
			var res = new List<ProfileModel>();
			var rnd = new Random();

			for (int i = 0; i < count; i++)
			{
				var newProfile = new ProfileModel();
				newProfile.result = new ProfileResult ();
				newProfile.result.profile = new Profile();
				// Next's upper bound is exclusive, so the suffix is nine digits from 100000000 to
				// 899999999; for example, 123456789 gives "79123456789".
				newProfile.result.phone = "79"+rnd.Next(100000000,900000000).ToString();
				// Appending the phone digits keeps emails apart even when the same prefix is
				// picked again.
				newProfile.result.profile.email = _emails[rnd.Next(0,_emails.Count)]+newProfile.result.phone+"@gmail.com";
				newProfile.result.profile.name = _names[rnd.Next(0,_names.Count)]+i;
				newProfile.result.profile.avatar = "http://api.app.example/"+_avatars[rnd.Next(0,_avatars.Count)];
				// Next(0,2) returns 0 or 1, which converts to false or true.
				newProfile.result.profile.emailNotifications = Convert.ToBoolean(rnd.Next(0,2));

				res.Add(newProfile);
			}

			//new list sorted by email notifications flag
			res = res.OrderByDescending(p=>p.result.profile.emailNotifications).ToList<ProfileModel>();

			// Profiles with notifications on come first, and the LINQ sort is stable, so each
			// group keeps its creation order.
			return res;
		}

		public List<ProfileModel> GetProfilesList()
		{
			return _profiles;		
		}

		public List<Contact> GetContacts()
		{
			var res = new List<Contact>();

			var rnd = new Random();

			// Each of the 50 contacts is only default-constructed, with no fields set here.
			for (int i = 0; i < 50; i++)
			{
				var newContact = new Contact();
				res.Add(newContact);
			}
			return res;
		}

		public FakeGaltetecService()
		{
			_profiles = CreateProfiles(100);
		}
	}
}
