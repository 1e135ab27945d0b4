/*
 * Registers the MvvmCross DownloadCache plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.DownloadCache;

namespace Galtetec.Droid.Bootstrap
{
	public class DownloadCachePluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
