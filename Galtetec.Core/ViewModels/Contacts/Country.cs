/*
 * Models the countries shown in a picker and the groups they are listed under. Opt-in JSON
 * serialization limits the serialized fields of Country to Name, Code and CallingCode. Title is
 * computed from those fields and is also what ToString returns. The remaining classes only hold
 * official and common name strings and carry no behaviour.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Galtetec.Core.ViewModels.Contacts
{
	/// <summary>
	/// Key is the group heading, and the list itself holds the countries listed under that heading.
	/// </summary>
	public class CountriesGroup : System.Collections.Generic.List<Country>
	{
		public string Key { get; set; }

		public CountriesGroup(string key, System.Collections.Generic.IEnumerable<Country> items)
			: base(items)
		{
			Key = key;
		}
	}
	[JsonObject(MemberSerialization.OptIn)]
	public class Country: MvxViewModel
	{
		public string Title
		{
			get
			{ 
				// The test is on Code, but the text shows CallingCode: an empty Code gives just
				// Name, otherwise Name "France" with CallingCode "33" gives "France (+33)".
				if (string.IsNullOrEmpty(Code))
					return this.Name;
				else
					return string.Format("{0} (+{1})", Name, CallingCode); 
			}
		}

        [JsonProperty]
		public string Name {get;set;}

        [JsonProperty]
		public string Code {get;set;}

        [JsonProperty]
		public string CallingCode {get;set;}

		public Country(string name, string code, string callingCode)
		{
			Name = name;
			Code = code;
			CallingCode = callingCode;
		}

		public override string ToString()
		{
			return Title;
		}
	}

	public class Name
	{
		public string common {get;set;}

		public string official {get;set;}

		public object native {get;set;}
	}

	public class Deu
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Fra
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Hrv
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Ita
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Jpn
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Nld
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Por
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Rus
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Spa
	{
		public string official {get;set;}

		public string common {get;set;}
	}

	public class Cym
	{
		public string official {get;set;}

		public string common {get;set;}
	}
		
	
}
