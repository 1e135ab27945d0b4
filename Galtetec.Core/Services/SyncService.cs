/*
 * Defines an event-argument type that carries a result message and a success flag; it does no
 * synchronization work itself.
 */
using System;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Galtetec.Core.Models;
using SQLite.Net.Async;
using SQLiteNetExtensions.Extensions;
using System.Linq.Expressions;
using Galtetec.Core.ViewModels.Contacts;


namespace Galtetec.Core.Services
{
	public class SyncService : EventArgs
	{
		public string Message;
		public bool Success;
	}
}
