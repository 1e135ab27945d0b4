// Stands in for MvvmCross 4.4's view-model layer: application, app start, navigation, view models, commands, bundles, view dispatch, language binder.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Core.ViewModels
{
	public interface IMvxAppStart
	{
		void Start(object hint = null);
	}

	public class MvxApplication
	{
		public virtual void Initialize() { }

		protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

		protected void RegisterAppStart(IMvxAppStart appStart) => Mvx.RegisterSingleton(appStart);
	}

	public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			var body = property.Body as UnaryExpression;
			RaisePropertyChanged(((MemberExpression)(body?.Operand ?? property.Body)).Member.Name);
		}

		public void RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);

		public void RaisePropertyChanged(string whichProperty) => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

		public virtual void RaisePropertyChanged(PropertyChangedEventArgs changedArgs) => PropertyChanged?.Invoke(this, changedArgs);
	}

	public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
	{
		protected IMvxViewDispatcher ViewDispatcher => Mvx.Resolve<IMvxViewDispatcher>();

		protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
			where TViewModel : IMvxViewModel
			=> ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle, requestedBy);

		protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
			=> ViewDispatcher.ShowViewModel(new MvxViewModelRequest(viewModelType, new MvxBundle(MvxBundle.ToSimplePropertyDictionary(parameterValuesObject)),
				presentationBundle, requestedBy ?? MvxRequestedBy.UserAction));

		protected bool Close(IMvxViewModel viewModel) => ViewDispatcher.Close(viewModel);
	}

	public interface IMvxViewModel
	{
		void Init(IMvxBundle parameters);
		void Start();
	}

	public class MvxViewModel : MvxNavigatingObject, IMvxViewModel
	{
		public virtual void Start() { }

		void IMvxViewModel.Init(IMvxBundle parameters) => InitFromBundle(parameters);

		protected virtual void InitFromBundle(IMvxBundle parameters) => CallBundleMethods("Init", parameters);

		protected virtual void ReloadFromBundle(IMvxBundle state) => CallBundleMethods("ReloadState", state);


		// Each public method of that name gets the bundle's values by parameter name (or, for one complex
		// parameter, an object filled by property name); a returned Task is awaited.
		protected void CallBundleMethods(string methodName, IMvxBundle bundle)
		{
			foreach (var method in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == methodName && !m.IsAbstract))
			{
				var parameters = method.GetParameters();
				object[] args;
				if (parameters.Length == 1 && parameters[0].ParameterType == typeof(IMvxBundle))
					args = new object[] { bundle };
				else if (parameters.Length == 1 && !MvxBundle.IsSimple(parameters[0].ParameterType))
					args = new[] { bundle.Read(parameters[0].ParameterType) };
				else
					args = parameters.Select(bundle.Read).ToArray();
				try
				{
					(method.Invoke(this, args) as Task)?.GetAwaiter().GetResult();
				}
				catch (TargetInvocationException e)
				{
					throw new MvxException(e.InnerException, "{0}.{1} failed", GetType().Name, methodName);
				}
			}
		}
	}

	public interface IMvxCommand : ICommand
	{
		void RaiseCanExecuteChanged();
		void Execute();
		bool CanExecute();
	}

	public interface IMvxAsyncCommand : IMvxCommand
	{
		Task ExecuteAsync(object parameter = null);
	}

	public abstract class MvxCommandBase
	{
		public event EventHandler CanExecuteChanged;

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		public bool CanExecute() => CanExecute(null);

		public void Execute() => Execute(null);

		public abstract bool CanExecute(object parameter);

		public abstract void Execute(object parameter);
	}

	public class MvxCommand : MvxCommandBase, IMvxCommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public MvxCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public override bool CanExecute(object parameter) => _canExecute == null || _canExecute();

		public override void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute?.Invoke();
		}
	}

	public class MvxCommand<T> : MvxCommandBase, IMvxCommand
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public override bool CanExecute(object parameter) => _canExecute == null || _canExecute((T)(parameter ?? default(T)));

		public override void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute?.Invoke((T)(parameter ?? default(T)));
		}
	}

	public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
	{
		private readonly Func<Task> _execute;
		private readonly Func<bool> _canExecute;

		public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public override bool CanExecute(object parameter) => _canExecute == null || _canExecute();

		public override async void Execute(object parameter) => await ExecuteAsync(parameter);

		public Task ExecuteAsync(object parameter = null) => CanExecute(parameter) ? _execute() : Task.CompletedTask;
	}

	public class MvxObservableCollection<T> : ObservableCollection<T>
	{
		public MvxObservableCollection() { }

		public MvxObservableCollection(IEnumerable<T> items) : base(items) { }
	}

	public interface IMvxBundle
	{
		IDictionary<string, string> Data { get; }
		object Read(Type type);
		object Read(ParameterInfo parameter);
	}

	// Values travel as strings, as in MvvmCross; they are parsed back to the parameter or property type.
	public class MvxBundle : IMvxBundle
	{
		public MvxBundle(IDictionary<string, string> data = null)
		{
			Data = data ?? new Dictionary<string, string>();
		}

		public IDictionary<string, string> Data { get; }

		public object Read(ParameterInfo parameter)
		{
			string value;
			if (Data.TryGetValue(parameter.Name, out value))
				return Parse(value, parameter.ParameterType);
			return parameter.HasDefaultValue ? parameter.DefaultValue : Default(parameter.ParameterType);
		}

		public object Read(Type type)
		{
			var result = Activator.CreateInstance(type);
			foreach (var property in type.GetProperties().Where(p => p.CanWrite && IsSimple(p.PropertyType)))
			{
				string value;
				if (Data.TryGetValue(property.Name, out value))
					property.SetValue(result, Parse(value, property.PropertyType));
			}
			return result;
		}

		public static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime);
		}

		public static object Parse(string value, Type type)
		{
			if (type == typeof(string))
				return value;
			if (string.IsNullOrEmpty(value))
				return Default(type);
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsEnum)
				return Enum.Parse(type, value, true);
			if (type == typeof(Guid))
				return Guid.Parse(value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		private static object Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

		public static IDictionary<string, string> ToSimplePropertyDictionary(object input)
		{
			if (input == null)
				return new Dictionary<string, string>();
			if (input is IDictionary<string, string> dictionary)
				return dictionary;
			if (input is IMvxBundle bundle)
				return bundle.Data;
			return input.GetType().GetProperties().Where(p => p.CanRead)
				.ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(input), CultureInfo.InvariantCulture));
		}
	}

	public class MvxRequestedBy
	{
		public static readonly MvxRequestedBy UserAction = new MvxRequestedBy();
	}

	public class MvxViewModelRequest
	{
		public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, MvxRequestedBy requestedBy)
		{
			ViewModelType = viewModelType;
			ParameterValues = parameterBundle?.Data ?? new Dictionary<string, string>();
			PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>();
			RequestedBy = requestedBy;
		}

		public Type ViewModelType { get; }
		public IDictionary<string, string> ParameterValues { get; }
		public IDictionary<string, string> PresentationValues { get; }
		public MvxRequestedBy RequestedBy { get; }
	}
}

namespace MvvmCross.Core.Views
{
	using MvvmCross.Core.ViewModels;
	using MvvmCross.Platform.Core;
	using MvvmCross.Platform.Platform;

	// The host's view layer: shows a loaded view model and closes one.
	public interface IMvxViewPresenter
	{
		void Show(IMvxViewModel viewModel, MvxViewModelRequest request);
		void Close(IMvxViewModel viewModel);
	}

	public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
	{
		bool ShowViewModel(MvxViewModelRequest request);
		bool Close(IMvxViewModel viewModel);
	}

	// Loads each requested view model (IoC construction, Init with the request's values, Start) and hands it
	// to the presenter. A host without a UI thread runs main-thread actions at once.
	public class MvxViewDispatcher : IMvxViewDispatcher
	{
		private readonly IMvxViewPresenter _presenter;

		public MvxViewDispatcher(IMvxViewPresenter presenter)
		{
			_presenter = presenter;
		}

		public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
		{
			try
			{
				action();
			}
			catch (Exception e) when (maskExceptions)
			{
				MvxTrace.TaggedError("MvxViewDispatcher", e.ToString());
			}
			return true;
		}

		public bool ShowViewModel(MvxViewModelRequest request)
		{
			_presenter.Show(LoadViewModel(request), request);
			return true;
		}

		public bool Close(IMvxViewModel viewModel)
		{
			_presenter.Close(viewModel);
			return true;
		}

		public static IMvxViewModel LoadViewModel(MvxViewModelRequest request)
		{
			try
			{
				var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
				viewModel.Init(new MvxBundle(request.ParameterValues));
				viewModel.Start();
				return viewModel;
			}
			catch (Exception e) when (!(e is MvxException))
			{
				throw new MvxException(e, "Failed to construct and initialize ViewModel for type {0}", request.ViewModelType.FullName);
			}
		}
	}
}

namespace MvvmCross.Localization
{
	public interface IMvxLanguageBinder
	{
	}

	public class MvxLanguageBinder : IMvxLanguageBinder
	{
		public MvxLanguageBinder(string namespaceKey, string typeKey)
		{
			NamespaceKey = namespaceKey;
			TypeKey = typeKey;
		}

		public string NamespaceKey { get; }
		public string TypeKey { get; }
	}
}
