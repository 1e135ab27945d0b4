using Galtetec.Core;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Touch;
using Xunit;

namespace Galtetec.Tests
{
	/// <summary>App.Initialize's branches, from the host's start on a data folder.</summary>
	public class StartTests
	{
		[Fact]
		public void NoTokenShowsStartScreen()
		{
			Device.Start().Wait<StartViewModel>();
			Assert.Null(GaltetecSingletone.Token);
		}

		[Fact]
		public void TouchWithoutTokenShowsRegisterScreen()
		{
			Device.Start(touch: true).Wait<RegisterViewModel>();
		}

		[Fact]
		public void TokenWithProfileShowsHome()
		{
			Device.Start(Harness.Folder("t1", "{\"id\":\"u1\",\"phone\":\"79001234567\",\"profile\":{\"name\":\"Ann\"}}")).Wait<HomeViewModel>();
			Assert.Equal("t1", GaltetecSingletone.Token);
			Assert.Equal("u1", GaltetecSingletone.Profile.id);
		}

		[Fact]
		public void TokenWithoutProfileIsDroppedAndReported()
		{
			GaltetecSingletone.Profile = null;
			var device = Device.Start(Harness.Folder("t1"));
			device.Wait<StartViewModel>();
			Assert.Null(GaltetecSingletone.Token);
			Assert.Contains("report: Initialize() GaltetecSingletone.Profile is null", device.Output.ToString());
		}
	}
}
