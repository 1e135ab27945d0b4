using Galtetec.Core;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Touch;
using Galtetec.Host;
using Xunit;

namespace Galtetec.Tests
{
	/// <summary>App.Initialize's branches, from the host's start on a data folder.</summary>
	public class StartTests
	{
		static string Folder(string token, string initMe)
		{
			var dir = Path.Combine(Path.GetTempPath(), "galtetec-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var preferences = new HostSharedPreferenceManager(dir);
			if (token != null)
				preferences.WriteString("token", token);
			if (initMe != null)
				preferences.WriteString("initMe", initMe);
			return dir;
		}

		[Fact]
		public void NoTokenShowsStartScreen()
		{
			Device.Start(Folder(null, null)).Wait<StartViewModel>();
			Assert.Null(GaltetecSingletone.Token);
		}

		[Fact]
		public void TouchWithoutTokenShowsRegisterScreen()
		{
			Device.Start(Folder(null, null), touch: true).Wait<RegisterViewModel>();
		}

		[Fact]
		public void TokenWithProfileShowsHome()
		{
			Device.Start(Folder("t1", "{\"id\":\"u1\",\"phone\":\"79001234567\",\"profile\":{\"name\":\"Ann\"}}")).Wait<HomeViewModel>();
			Assert.Equal("t1", GaltetecSingletone.Token);
			Assert.Equal("u1", GaltetecSingletone.Profile.id);
		}

		[Fact]
		public void TokenWithoutProfileIsDroppedAndReported()
		{
			GaltetecSingletone.Profile = null;
			var device = Device.Start(Folder("t1", null));
			device.Wait<StartViewModel>();
			Assert.Null(GaltetecSingletone.Token);
			Assert.Contains("report: Initialize() GaltetecSingletone.Profile is null", device.Output.ToString());
		}
	}
}
