/*
 * Holds a task's Id and Title as two settable strings: a plain parameter object with no behaviour
 * of its own.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Galtetec.Core.Models;
using Galtetec.Core.Helpers;
using MvvmCross.Plugins.Messenger;
using Galtetec.Core;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class TaskDetailParameters
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
