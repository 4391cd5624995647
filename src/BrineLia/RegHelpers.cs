// Reads and writes values under HKCU\Software\<path>; where the registry can't be reached, reads return false and writes do nothing.
using System;
using Microsoft.Win32;

namespace BrineLia
{
    public static class RegHelpers
    {
        /// <summary>Opens root\Software\path (HKCU, or HKLM when isLocalMachine; a RegistryKey root takes the path as is) and runs action on it.</summary>
        private static T Access<T>(string path, bool isLocalMachine, object root, Func<RegistryKey, string, RegistryKey> open, Func<RegistryKey, T> action)
        {
            try
            {
                RegistryKey baseKey = root as RegistryKey;
                string subPath = baseKey == null ? @"Software\" + path : path;
                using (RegistryKey key = open(baseKey ?? (isLocalMachine ? Registry.LocalMachine : Registry.CurrentUser), subPath))
                    return key != null ? action(key) : default(T);
            }
            catch (Exception) // PlatformNotSupportedException (or its TypeInitializationException) off Windows, denied access
            {
                return default(T);
            }
        }

        public static bool ReadRegistryString(this string path, string name, ref string value, string defaultValue = null, bool isLocalMachine = false, object root = null)
        {
            object read = Access(path, isLocalMachine, root, (key, subPath) => key.OpenSubKey(subPath), key => key.GetValue(name));
            if (read != null)
                value = Convert.ToString(read);
            else if (defaultValue != null)
                value = defaultValue;
            return read != null;
        }

        public static bool ReadRegistryDouble(this string path, string name, ref double value)
        {
            string text = null;
            double read;
            if (!path.ReadRegistryString(name, ref text) || !double.TryParse(text, out read))
                return false;
            value = read;
            return true;
        }

        public static bool ReadRegistryKeysBySubPath(this string path, ref string[] subKeys)
        {
            string[] names = Access(path, false, null, (key, subPath) => key.OpenSubKey(subPath), key => key.GetSubKeyNames());
            if (names != null)
                subKeys = names;
            return names != null;
        }

        public static void SaveRegistryString(this string path, string name, string value, bool isLocalMachine = false, object root = null)
        {
            Access(path, isLocalMachine, root, (key, subPath) => key.CreateSubKey(subPath), key => { key.SetValue(name, value); return true; });
        }

        /// <summary>Removes the value name under path.</summary>
        public static void RemoveRegistryKey(this string path, string name)
        {
            Access(path, false, null, (key, subPath) => key.OpenSubKey(subPath, true), key => { key.DeleteValue(name, false); return true; });
        }
    }
}
