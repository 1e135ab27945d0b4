// Stands in for MvvmCross 4.4's platform layer: the Mvx IoC container, type scanning, exceptions, trace, main-thread dispatcher, colour and value converters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
	public static class Mvx
	{
		private class Entry { public Func<object> Get; public bool IsSingleton; }
		private static readonly Dictionary<Type, Entry> _entries = new Dictionary<Type, Entry>();

		internal static void Register(Type type, Func<object> get, bool isSingleton)
		{
			lock (_entries) _entries[type] = new Entry { Get = get, IsSingleton = isSingleton };
		}

		private static Entry Find(Type type)
		{
			Entry entry;
			lock (_entries) _entries.TryGetValue(type, out entry);
			return entry;
		}

		// Built on first use, once; a failed construction is retried on the next resolve.
		internal static Func<object> Lazy(Func<object> constructor)
		{
			object instance = null;
			var gate = new object();
			return () => { lock (gate) return instance ?? (instance = constructor()); };
		}

		public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
			=> Register(typeof(TInterface), () => instance, true);

		public static bool CanResolve(Type type) => Find(type) != null;

		public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

		public static object Resolve(Type type)
		{
			var entry = Find(type);
			if (entry == null)
				throw new MvxException("Failed to resolve type {0}", type.FullName);
			return entry.Get();
		}

		public static bool TryResolve<T>(out T resolved) where T : class
		{
			var entry = Find(typeof(T));
			resolved = entry == null ? null : (T)entry.Get();
			return entry != null;
		}

		public static T GetSingleton<T>() where T : class
		{
			var entry = Find(typeof(T));
			if (entry == null || !entry.IsSingleton)
				throw new MvxException("No singleton registered for {0}", typeof(T).FullName);
			return (T)entry.Get();
		}

		// Constructor injection: the public constructor with the most parameters that all resolve (or have defaults).
		public static object IocConstruct(Type type)
		{
			foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
			{
				var parameters = ctor.GetParameters();
				if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
					continue;
				var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
				try
				{
					return ctor.Invoke(args);
				}
				catch (TargetInvocationException e)
				{
					throw new MvxException(e.InnerException, "Failed to construct {0}", type.FullName);
				}
			}
			throw new MvxException("Failed to construct {0}: no public constructor whose parameters resolve", type.FullName);
		}

		public static void Trace(MvxTraceLevel level, string message, params object[] args) => MvxTrace.Trace(level, null, message, args);
	}
}

namespace MvvmCross.Platform.IoC
{
	public class ServiceTypeAndImplementationTypePair
	{
		public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
		{
			ServiceTypes = serviceTypes;
			ImplementationType = implementationType;
		}

		public List<Type> ServiceTypes { get; }
		public Type ImplementationType { get; }
	}

	public static class MvxTypeExtensions
	{
		// Concrete classes with a public constructor.
		public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
			=> assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetConstructors().Length > 0);

		public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
			=> types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

		public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
			=> types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

		// One instance per implementation, shared by all its interfaces, built on first resolve.
		public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
		{
			foreach (var pair in pairs)
			{
				var get = Mvx.Lazy(() => Mvx.IocConstruct(pair.ImplementationType));
				foreach (var serviceType in pair.ServiceTypes)
					Mvx.Register(serviceType, get, true);
			}
		}
	}
}

namespace MvvmCross.Platform.Exceptions
{
	public class MvxException : Exception
	{
		public MvxException(string message) : base(message) { }

		public MvxException(string messageFormat, params object[] messageFormatArguments)
			: base(string.Format(messageFormat, messageFormatArguments)) { }

		public MvxException(Exception innerException, string messageFormat, params object[] formatArguments)
			: base(string.Format(messageFormat, formatArguments), innerException) { }
	}
}

namespace MvvmCross.Platform.Platform
{
	public enum MvxTraceLevel { Diagnostic, Warning, Error }

	public static class MvxTrace
	{
		public static void TaggedError(string tag, string message, params object[] args) => Trace(MvxTraceLevel.Error, tag, message, args);

		public static void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
		{
			var text = args != null && args.Length > 0 ? string.Format(message, args) : message;
			Console.Error.WriteLine(tag == null ? $"{level}: {text}" : $"{tag}: {level}: {text}");
		}
	}
}

namespace MvvmCross.Platform.Core
{
	public interface IMvxMainThreadDispatcher
	{
		bool RequestMainThreadAction(Action action, bool maskExceptions = true);
	}
}

namespace MvvmCross.Platform.UI
{
	public class MvxColor
	{
		public MvxColor(int red, int green, int blue, int alpha = 255)
		{
			R = red;
			G = green;
			B = blue;
			A = alpha;
		}

		public int R { get; }
		public int G { get; }
		public int B { get; }
		public int A { get; }
		public int ARGB => (A << 24) | (R << 16) | (G << 8) | B;

		public override string ToString() => "#" + ARGB.ToString("X8");
	}
}

namespace MvvmCross.Platform.Converters
{
	public abstract class MvxValueConverter<TFrom, TTo>
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			=> Convert((TFrom)value, targetType, parameter, culture);

		protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
	}
}
