/*
 * Registers the MvvmCross Messenger plugin loader so app setup loads it.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Messenger;

namespace Galtetec.Droid.Bootstrap
{
	public class MessengerPluginBootstrap
		: MvxPluginBootstrapAction<PluginLoader>
	{
	}
}
