/*
 * Registers the MvvmCross Json plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Json;

namespace Galtetec.Droid.Bootstrap
{
	public class JsonPluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
