using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Contacts;
using Xunit;

namespace Galtetec.Tests
{
	public class CountryTests
	{
		[Fact]
		public void PickedCountryReachesLoginThroughMessenger()
		{
			var device = Device.Start();
			var login = device.Do("do StartCommand").Wait<LoginViewModel>();
			var countries = device.Do("do SelectCountryCommand").Wait<CountriesViewModel>();
			Assert.All(countries.GroupedList, g => Assert.All(g, c => Assert.StartsWith(g.Key, c.Name)));

			device.Do("pick Countries " + countries.Countries.FindIndex(c => c.Code == "DE"));

			Assert.Same(login, device.Wait<LoginViewModel>());
			Assert.Equal("Germany", login.Country.Name);
			Assert.Equal("49", login.Country.CallingCode);
			// The number typed without "+" keeps the chosen country.
			device.Do("set Phone 15112345678");
			Assert.Equal("Germany", login.Country.Name);
		}
	}
}
