/*
 * Runs MvvmCross Android setup once, while other callers wait for that run instead of starting
 * their own. The first caller creates the waiter list, which marks a run in progress. It then
 * retries EnsureInitialized every second for as long as that throws MvxException. Later callers
 * add a completion source and await it. On success, the list is detached and every waiter is
 * completed on the application's synchronization context.
 */
using Android.App;
using Android.Util;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galtetec.Droid.Helpers
{
    public static class MvxAndroidSetupSingletonUtility
    {
        private static readonly string Tag = typeof(MvxAndroidSetupSingletonUtility).Name;
        /// <summary>
        /// Null while no setup loop is running; non-null while a loop runs, holding the callers
        /// that wait on it.
        /// </summary>
        private static List<TaskCompletionSource<bool>> s_awaitingInitializers;

        public static async Task SafeEnsureInitialized()
        {
            if (s_awaitingInitializers != null)
            {
                // wait for the current thread to finish... then return
                var completion = new TaskCompletionSource<bool>();
                s_awaitingInitializers.Add(completion);
                Log.Debug(Tag, "SafeEnsureInitialized: Adding waiter, waiting count = " + s_awaitingInitializers.Count);

                await completion.Task;
                return;
            }

            Log.Debug(Tag, "SafeEnsureInitialized: No current waiters");
            s_awaitingInitializers = new List<TaskCompletionSource<bool>>();
            while (true)
            {
                try
                {
                  
                    Log.Debug(Tag, "SafeEnsureInitialized: Trying EnsureInitialized()");

                    MvxAndroidSetupSingleton.EnsureSingletonAvailable(Application.Context)
                        .EnsureInitialized();

                    if (s_awaitingInitializers != null)
                    {
                        // The list is detached before the waiters are completed, so a caller
                        // arriving after this point starts its own pass instead of joining a list
                        // that will never finish.
                        var copy = s_awaitingInitializers;
                        s_awaitingInitializers = null;

                        Log.Debug(Tag, "SafeEnsureInitialized: Success, posting completion result to " + copy.Count + " waiters");
                        // The waiters are released in a posted callback, on the application
                        // context, after this method has left its loop.
                        Application.SynchronizationContext.Post(ignored =>
                        {
                            foreach (var awaiting in copy)
                            {
                                awaiting.SetResult(true);
                            }
                        }, null);
                    }

                    break;
                }
                catch (MvxException ex)
                {
                    Log.Debug(Tag, "Caught MvxException, assuming it is 'Multiple initialize calls made': " + ex);
                    // assume the Mvx exception was caused by multiple setup from same splash screen - in this case, we should be able to bale here
                }

                // Reached only after an MvxException; the next attempt comes one second later,
                // with no limit on retries.
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }
    }
}
