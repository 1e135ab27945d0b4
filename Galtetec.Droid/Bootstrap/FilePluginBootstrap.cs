/*
 * Registers the MvvmCross File plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.File;

namespace Galtetec.Droid.Bootstrap
{
	public class FilePluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
