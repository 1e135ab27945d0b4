/*
 * Registers the MvvmCross Visibility plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Visibility;

namespace Galtetec.Droid.Bootstrap
{
	public class VisibilityPluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
