using Galtetec.Core;
using Galtetec.Core.Models;
using Galtetec.Core.Properties;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using Galtetec.Core.ViewModels.Touch;
using Galtetec.Host;
using MvvmCross.Platform;
using Xunit;

namespace Galtetec.Tests
{
	/// <summary>Sign-in and session jobs: J1, J1t, J28, J31, J32, and the rules they rest on.</summary>
	public class SessionTests
	{
		// Stage one on the login screen for a new number, up to the code.
		static (Device Device, LoginViewModel Login, string Phone) AtCode(string phone = null)
		{
			var device = Device.Start();
			phone = phone ?? Harness.NewPhone();
			var login = device.Do("do StartCommand").Wait<LoginViewModel>();
			device.Do("set Phone +" + phone, "do ContinueCommand");
			Harness.Until(() => login.IsStageTwo, "stage two: " + login.ErrorMessage);
			return (device, login, phone);
		}

		static string Code(string phone) => Harness.Server.State.LastCode(phone);

		[Fact]
		public void J1_SignUpStaysSignedInAfterRestartAndSignsInOnAnotherDevice()
		{
			var a = Device.SignUp("Ann & Co");
			a.Restart().Wait<HomeViewModel>();
			Assert.Equal("Ann & Co", GaltetecSingletone.Profile.profile.name);

			var (b, login, _) = AtCode(a.Phone);
			Assert.True(login.IsLogin);
			Assert.Equal(string.Format(Strings.AccessCodeSentWithNumber, a.Phone), login.ErrorMessage);
			Assert.False(login.IsRegistration);
			b.Do("set Key " + Code(a.Phone), "do ContinueCommand").Wait<HomeViewModel>();
			Assert.Equal(Harness.Server.State.FindUser(a.Phone).Id, GaltetecSingletone.Profile.id);
			Assert.Equal("Ann & Co", GaltetecSingletone.Profile.profile.name);
		}

		[Fact]
		public void ContinueNeedsFiveOrSixDigitCodeAndNameOfNewUser()
		{
			var (device, login, _) = AtCode();
			Assert.True(login.IsRegistration);
			device.Do("set Name Ann");
			foreach (var (key, can) in new[] { ("1234", false), ("1234567", false), ("12a45", false), ("12345", true), (" 123456 ", true) })
			{
				login.Key = key;
				Assert.True(can == login.CanExecuteContinue, key);
			}
			login.Name = " ";
			Assert.False(login.CanExecuteContinue);
		}

		[Fact]
		public void WrongCodeIsToldAndKeepsTheCodeStage()
		{
			var (device, login, phone) = AtCode();
			device.Do("set Key " + (Code(phone) == "11111" ? "22222" : "11111"), "set Name Ann", "do ContinueCommand");
			Harness.Until(() => login.ErrorMessage == Strings.WrongCode, "WrongCode: " + login.ErrorMessage);
			Assert.True(login.IsStageTwo);
			Assert.Same(login, device.Screen);
		}

		[Fact]
		public void ServerDownGivesConnectionErrorInBothStages()
		{
			var device = Device.Start();
			var login = device.Do("do StartCommand").Wait<LoginViewModel>();
			Harness.Offline(() => device.Do("set Phone +" + Harness.NewPhone(), "do ContinueCommand"));
			Harness.Until(() => login.ErrorMessage == Strings.ConnectionError, "ConnectionError: " + login.ErrorMessage);
			Assert.False(login.IsStageTwo);

			var (atCodeDevice, atCode, phone) = AtCode();
			Harness.Offline(() => atCodeDevice.Do("set Key " + Code(phone), "set Name Ann", "do ContinueCommand"));
			Harness.Until(() => atCode.ErrorMessage == Strings.ConnectionError, "ConnectionError: " + atCode.ErrorMessage);
		}

		[Fact]
		public void J1t_TouchSignUpThenSignInWithCodeOnly()
		{
			var phone = Harness.NewPhone();
			foreach (var existing in new[] { false, true })
			{
				var device = Device.Start(touch: true);
				device.Wait<RegisterViewModel>();
				device.Do("set Phone +" + phone, "do ContinueCommand");
				if (existing)
					device.Wait<VerifyViewModel>();
				else
					device.Wait<CreateUserViewModel>().Name = "Tom";
				device.Do("set Key " + Code(phone), "do ContinueCommand").Wait<HomeViewModel>();
				Assert.Equal("Tom", GaltetecSingletone.Profile.profile.name);
			}
		}

		[Fact]
		public void TouchValidateRules()
		{
			var device = Device.Start(touch: true);
			device.Wait<RegisterViewModel>();
			device.Do("set Phone +" + Harness.NewPhone(), "do ContinueCommand");
			var create = device.Wait<CreateUserViewModel>();
			device.Do("set Key 12345");
			Assert.False(create.CanExecuteContinue);
			device.Do("set Name Tom");
			Assert.True(create.CanExecuteContinue);

			var verify = new VerifyViewModel();
			foreach (var (key, can) in new[] { ("1234", false), (" 12345", false), ("123456", true) })
			{
				verify.Key = key;
				Assert.True(can == verify.CanExecuteContinue, key);
			}
		}

		[Fact]
		public async Task J28_RefreshSendsAndTheStartSyncReceives()
		{
			var a = Device.SignUp("Ann");
			var b = Device.SignUp("Bob");
			var home = (HomeViewModel)b.Screen;
			await HomeViewModel.AddUser(new AddedUser { Phone = a.Phone, Name = "Ann" });
			b.Do("do RefreshCommand");
			// The sync's message refreshes the contacts screen, which lists the request to Ann as outgoing.
			Harness.Until(() => !GaltetecSingletone.NeedSync && home.Contacts.GroupedList is var groups && groups.Count == 3
				&& groups[2].Any(c => c.Contact.phone == a.Phone), "refresh");

			a.Restart().Wait<HomeViewModel>();
			var contacts = await Mvx.Resolve<ISyncService>().GetContacts();
			Assert.Contains(contacts, c => c.phone == b.Phone && c.request == RequestType.Incoming);
		}

		[Fact]
		public void J31_LogoutClearsTheSessionAndNextStartShowsStart()
		{
			var a = Device.SignUp("Ann");
			a.Do("pick MenuItems 0").Wait<ProfileViewModel>();
			a.Do("do LogoutCommand");
			var preferences = new HostSharedPreferenceManager(a.DataDir);
			Assert.False(preferences.KeyExists("token"));
			Assert.False(preferences.KeyExists("initMe"));
			a.Restart().Wait<StartViewModel>();
			Assert.Null(GaltetecSingletone.Token);
		}

		[Fact]
		public void J32_FeedbackMailsSupportAndTelegramOpensTheChannel()
		{
			var a = Device.SignUp("Ann");
			var home = (HomeViewModel)a.Screen;
			a.Do("pick MenuItems 5", "back", "pick MenuItems 6");
			Assert.Contains("send e-mail to: support@taskplanner.example", a.Output.ToString());
			Assert.Matches(@"open url: https://telegram\.me/example_channel(_ru)?\n", a.Output.ToString());
			Assert.Equal(HomeViewModel.Section.Main, home.SelectedItem.Section);
		}
	}
}
