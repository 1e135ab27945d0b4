/*
 * Registers the MvvmCross ResourceLoader plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.ResourceLoader;

namespace Galtetec.Droid.Bootstrap
{
	public class ResourceLoaderPluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
