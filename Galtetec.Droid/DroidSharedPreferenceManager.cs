/*
 * Implements ISharedPreferenceManager over the "<package>_preferences" file, the same file
 * Android's default preferences use, opened in MultiProcess mode. Every method fetches the
 * preferences again under one per-instance lock, so each call can pick up changes made by another
 * process. Writes go through Apply, which updates memory at once and persists asynchronously.
 * Missing keys read as 0, false, null, or the caller's default.
 */
#pragma warning disable 1591

using System;

using Android.Content;
using Android.Preferences;

using Galtetec.Core.Services;


namespace Galtetec.Droid
{
    public class DroidSharedPreferenceManager : ISharedPreferenceManager
    {
        private readonly Context _applicationContext;
        /// <summary>
        /// Serializes calls on this instance only; separate instances do not share the lock.
        /// </summary>
        private readonly object _locker = new object();

        public DroidSharedPreferenceManager(Context applicationContext) {
            _applicationContext = applicationContext;
        }

        public bool KeyExists(string key) {
            lock (_locker) {
                var pref   = GetDefaultSharedPreferences(_applicationContext);
                return pref.Contains(key);
            }
        }

        /// <summary>
        /// A call with only a key binds to the overload without the optional parameter, and both
        /// return null for a missing key.
        /// </summary>
        public string ReadString(string key, string defaultValue = null)
        {
            lock (_locker)
            {
                var pref = GetDefaultSharedPreferences(_applicationContext);
                return pref.GetString(key, defaultValue);
            }
        }

        public void WriteString(string key, string value) {
            lock (_locker) {
                var    pref   = GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.PutString(key, value);
                // Apply gives no failure result; a disk write error is not reported to the caller.
                editor.Apply();
            }
        }

        public int ReadInt(string key) {
            lock (_locker) {
                var pref   = GetDefaultSharedPreferences(_applicationContext);
                // A stored 0 and a missing key both read as 0; use KeyExists to tell them apart.
                return pref.GetInt(key, 0);
            }
        }

        public void WriteInt(string key, int value) {
            lock (_locker) {
                var    pref   = GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.PutInt(key, value);
                editor.Apply();
            }
        }

        public bool ReadBool(string key) {
            lock (_locker) {
                var pref   = GetDefaultSharedPreferences(_applicationContext);
                return pref.GetBoolean(key, false);
            }
        }

        public void WriteBool(string key, bool value) {
            lock (_locker) {
                var    pref   = GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.PutBoolean(key, value);
                editor.Apply();
            }
        }

        public void Clear(string key) {
            lock (_locker) {
                var    pref   = GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.Remove(key);
                editor.Apply();
            }
        }

        /// <summary>
        /// Removes every key in this preferences file, not only those written through this class.
        /// </summary>
        public void Clear() {
            lock (_locker) {
                var pref   = GetDefaultSharedPreferences(_applicationContext);
                var editor = pref.Edit();

                editor.Clear();
                editor.Apply();
            }
        }

        private static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            // MultiProcess asks Android to reload the file when another process has changed it,
            // checked each time the preferences are fetched.
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.MultiProcess);
        }

        public string ReadString(string key)
        {
            lock (_locker)
            {
                var pref = GetDefaultSharedPreferences(_applicationContext);
                return pref.GetString(key, null);
            }
        }
    }
}
