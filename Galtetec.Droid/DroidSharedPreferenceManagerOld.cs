/*
 * Implements ISharedPreferenceManager on PreferenceManager's default preferences, without
 * MultiProcess mode, so changes from another process may not be seen. Each call fetches the
 * preferences under an instance lock, and writes use Apply. Missing keys read as null, 0, or
 * false.
 */
#pragma warning disable 1591

using System;

using Android.Content;
using Android.Preferences;

using Galtetec.Core.Services;


namespace Galtetec.Droid
{
    public class DroidSharedPreferenceManagerOld : ISharedPreferenceManager
    {
        private readonly Context _applicationContext;
        /// <summary>
        /// Guards only calls on this instance.
        /// </summary>
        private readonly object _locker = new object();

        public DroidSharedPreferenceManagerOld(Context applicationContext) {
            _applicationContext = applicationContext;
        }

        public bool KeyExists(string key) {
            lock (_locker) {
                var pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                return pref.Contains(key);
            }
        }

        /// <summary>
        /// Returns null when the key is absent; there is no caller-supplied default here.
        /// </summary>
        public string ReadString(string key) {
            lock (_locker) {
                var    pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                return pref.GetString(key, null);
            }
        }

        public void WriteString(string key, string value) {
            lock (_locker) {
                var    pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.PutString(key, value);
                editor.Apply();
            }
        }

        /// <summary>
        /// A stored 0 is indistinguishable from a missing key without KeyExists.
        /// </summary>
        public int ReadInt(string key) {
            lock (_locker) {
                var pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                return pref.GetInt(key, 0);
            }
        }

        public void WriteInt(string key, int value) {
            lock (_locker) {
                var    pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.PutInt(key, value);
                editor.Apply();
            }
        }

        public bool ReadBool(string key) {
            lock (_locker) {
                var pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                return pref.GetBoolean(key, false);
            }
        }

        public void WriteBool(string key, bool value) {
            lock (_locker) {
                var    pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.PutBoolean(key, value);
                editor.Apply();
            }
        }

        /// <summary>
        /// Removes only this key; other entries stay.
        /// </summary>
        public void Clear(string key) {
            lock (_locker) {
                var    pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                var    editor = pref.Edit();
                editor.Remove(key);
                editor.Apply();
            }
        }

        /// <summary>
        /// Wipes the whole default preferences file for the app.
        /// </summary>
        public void Clear() {
            lock (_locker) {
                var pref   = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
                var editor = pref.Edit();

                editor.Clear();
                editor.Apply();
            }
        }
    }
}
