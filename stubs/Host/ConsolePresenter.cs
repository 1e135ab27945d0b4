// Stands in for MvvmCross.Droid's view presenter and the Android views: prints the current screen and turns typed lines into the user's input.
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Galtetec.Core;
using Galtetec.Core.Services;
using Galtetec.Core.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace Galtetec.Host
{
	/// <summary>
	/// Lines: set &lt;Property&gt; &lt;value&gt;, do &lt;Command&gt; [value], pick &lt;ListProperty&gt; &lt;index&gt; [Command or Property], back, show, quit.
	/// A name may be a path into the screen, such as Contacts[0].OpenCommand. While a dialog waits, the next line answers it.
	/// </summary>
	public class ConsolePresenter : IMvxViewPresenter
	{
		// Controls that a view hides or disables while a bool of the screen is false, as the layouts bind them.
		private static readonly Dictionary<string, string> _enabledBy = new Dictionary<string, string> { ["RepeatTask"] = "IsTaskRepeatVisible", ["ContinueCommand"] = "CanExecuteContinue" };
		private readonly List<IMvxViewModel> _screens = new List<IMvxViewModel>();
		private readonly TextWriter _output;
		private bool _shown;

		public ConsolePresenter(TextWriter output)
		{
			_output = output;
		}

		public IMvxViewModel Current { get { lock (_screens) return _screens.LastOrDefault(); } }

		public void Show(IMvxViewModel viewModel, MvxViewModelRequest request)
		{
			if (viewModel is HomeViewModel home)
			{
				// As HomeView: OnCreate opens My Tasks (here it stays the section under Home), OnStart posts the last activity,
				// and its network receiver (the broadcast is sticky, so at once) registers push if not yet and syncs; Home shows once that sync is done.
				home.SelectedItem = home.MenuItems[1];
				home.CurrentSection = HomeViewModel.Section.Main;
				Mvx.Resolve<IGaltetecService>().SetLastActivity(GaltetecSingletone.Token, TimeZoneInfo.Local.Id);
				if (!GaltetecSingletone.IsPushRegistered)
					Mvx.Resolve<IPushService>().RegisterPush();
				Task.Run(() => Mvx.Resolve<ISyncService>().Sync(false, false)).Wait();
			}
			lock (_screens) _screens.Add(viewModel);
			_shown = true;
			Print();
		}

		public void Close(IMvxViewModel viewModel)
		{
			lock (_screens) _screens.Remove(viewModel);
			_shown = true;
			Print();
		}

		/// <summary>Handles one input line; false on quit.</summary>
		public bool Execute(string line)
		{
			var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			_shown = false;
			try
			{
				if (((HostAlertDialogService)Mvx.Resolve<IAlertDialogService>()).Answer(line.Trim()) || words.Length == 0)
					return true;
				var screen = Current;
				var name = words.Length > 1 ? words[1] : null;
				var value = words.Length > 2 ? words[2] : null;
				switch (words[0])
				{
					case "quit":
						return false;
					case "show":
						break;
					case "back":
						Close(screen);
						return true;
					case "set":
						var owner = Owner(screen, ref name);
						if (Disabled(owner, name))
							break;
						var property = owner.GetType().GetProperty(name);
						// Bytes (an image the chooser picked) are read from the file named.
						property.SetValue(owner, property.PropertyType == typeof(byte[]) ? File.ReadAllBytes(value) : MvxBundle.Parse(value, property.PropertyType));
						break;
					case "do":
						owner = Owner(screen, ref name);
						if (Disabled(owner, name))
							break;
						if ((owner.GetType().GetProperty(name) ?? owner.GetType().GetProperty(name + "Command"))?.GetValue(owner) is ICommand command)
							Run(command, value);
						else
							Call(owner, name, value);
						break;
					case "pick":
						var args = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
						if (args.Length > 1 && Disabled(screen, args[1]))
							break;
						var item = Get(screen, $"{name}[{args[0]}]");
						var takers = screen.GetType().GetProperties().Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType))
							.Select(p => (p.Name, Command: p.GetValue(screen) as ICommand))
							.Where(c => args.Length > 1 ? c.Name == args[1] : ItemType(c.Command)?.IsInstanceOfType(item) == true).ToList();
						// A list binds SelectedItem before its item click, so a command that takes no item reads the row from there.
						var row = screen.GetType().GetProperty("SelectedItem");
						// Or a picker's property named instead of a command, such as TasksSortOrder.
						var selected = args.Length > 1 ? screen.GetType().GetProperty(args[1]) : row;
						if (takers.Count == 1 && ItemType(takers[0].Command) == null && row?.PropertyType.IsInstanceOfType(item) == true)
							row.SetValue(screen, item);
						if (takers.Count == 1)
							Run(takers[0].Command, item);
						else if (takers.Count == 0 && selected != null)
							selected.SetValue(screen, item);
						else
							_output.WriteLine("which command? " + string.Join(", ", takers.Select(c => c.Name)));
						break;
					default:
						_output.WriteLine("? set <Property> <value> | do <Command> [value] | pick <List> <index> [Command] | back | show | quit");
						return true;
				}
			}
			catch (Exception e)
			{
				for (var error = e; error != null; error = error.InnerException)
					if (!(error is TargetInvocationException))
						_output.WriteLine("error: " + error.Message);
			}
			if (!_shown)
				Print();
			return true;
		}

		// What no view offers: a member of a model such as TaskEventData (the layouts bind view-model members only), or a control hidden or disabled now.
		private bool Disabled(object owner, string name)
		{
			var disabled = !(owner is IMvxViewModel) || (_enabledBy.TryGetValue(name, out var flag) || _enabledBy.TryGetValue(name + "Command", out flag)) && owner.GetType().GetProperty(flag)?.GetValue(owner) is false;
			if (disabled)
				_output.WriteLine("(cannot execute now)");
			return disabled;
		}

		private void Run(ICommand command, object value)
		{
			var type = ItemType(command);
			if (value is string text && type != null && MvxBundle.IsSimple(type))
				value = MvxBundle.Parse(text, type);
			if (command.CanExecute(value))
				command.Execute(value);
			else
				_output.WriteLine("(cannot execute now)");
		}

		// A public method of the screen, such as DoAddFileCommand(path) or NavigateTo(type, id, addinfo): one word each parameter, in order, the last the rest.
		// Else a dialog of the screen's view (HostViews), handed the screen and the value.
		private void Call(object owner, string name, string value)
		{
			var method = owner.GetType().GetMethods().FirstOrDefault(m => m.Name == name && !m.IsSpecialName);
			var view = method != null ? null : typeof(HostViews).GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters()[0].ParameterType.IsInstanceOfType(owner))
				?? throw new MissingMemberException(owner.GetType().Name, name);
			var words = value?.Split(' ', method?.GetParameters().Length ?? 0, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
			var args = view != null ? new object[] { owner, value }.Take(view.GetParameters().Length) : method.GetParameters().Select((p, i) => i < words.Length ? MvxBundle.Parse(words[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null);
			var result = (view ?? method).Invoke(view != null ? null : owner, args.ToArray());
			(result as Task)?.GetAwaiter().GetResult();
			if ((result as Task<string>)?.Result is string text && text != "")
				_output.WriteLine(text);
		}

		private static Type ItemType(ICommand command)
			=> command?.GetType().IsGenericType == true ? command.GetType().GetGenericArguments()[0] : null;

		private static object Owner(object screen, ref string path)
		{
			var last = path.LastIndexOf('.');
			var owner = last < 0 ? screen : Get(screen, path.Substring(0, last));
			path = path.Substring(last + 1);
			return owner;
		}

		private static object Get(object owner, string path)
		{
			foreach (var segment in path.Split('.'))
			{
				var match = Regex.Match(segment, @"^(\w+)(?:\[(\d+)\])?$");
				owner = owner.GetType().GetProperty(match.Groups[1].Value).GetValue(owner);
				if (match.Groups[2].Success)
					owner = ((IEnumerable)owner).Cast<object>().ElementAt(int.Parse(match.Groups[2].Value));
			}
			return owner;
		}

		public void Print()
		{
			var screen = Current;
			lock (_output)
			{
				if (screen == null)
				{
					_output.WriteLine("== (no screen)");
					return;
				}
				_output.WriteLine("== " + screen.GetType().Name);
				var commands = new List<string>();
				foreach (var property in screen.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
				{
					if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
					{
						commands.Add(property.Name);
						continue;
					}
					object value;
					try
					{
						value = property.GetValue(screen);
					}
					catch (Exception e)
					{
						value = "!" + (e.InnerException ?? e).GetType().Name;
					}
					if (value is IEnumerable items && !(value is string))
					{
						_output.WriteLine($"  {property.Name}:");
						var index = 0;
						foreach (var item in items.Cast<object>().ToList())
							_output.WriteLine($"    [{index++}] {Describe(item)}");
					}
					else
						_output.WriteLine($"  {property.Name} = {Describe(value)}");
				}
				_output.WriteLine("  commands: " + string.Join(", ", commands));
			}
		}

		// Simple values as they are; an object as its simple, non-empty properties.
		private static string Describe(object value)
		{
			if (value == null || MvxBundle.IsSimple(value.GetType()) || value.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
				return value?.ToString() ?? "null";
			var parts = value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && MvxBundle.IsSimple(p.PropertyType))
				.Select(p => { try { return (p.Name, Value: p.GetValue(value)); } catch { return (p.Name, Value: null); } })
				.Where(p => p.Value != null && p.Value.ToString() != "")
				.Select(p => $"{p.Name}={p.Value}");
			return "{ " + string.Join(", ", parts) + " }";
		}
	}
}
