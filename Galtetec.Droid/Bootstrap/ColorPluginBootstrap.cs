/*
 * Registers the MvvmCross Color plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Color;

namespace Galtetec.Droid.Bootstrap
{
	public class ColorPluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
