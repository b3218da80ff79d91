/*
 * Stand-in for MelonLoader, the mod loader (a host program, not rebuilt here): only the members the
 * mod calls, plus MelonMod.Load, which does the loader's part for a mod assembly at game start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name;

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger LoggerInstance { get; private set; }
        public HarmonyLib.Harmony HarmonyInstance { get; private set; }

        public virtual void OnInitializeMelon()
        {
        }

        // The loader's part at game start: create the mod the assembly's MelonInfo names and start it
        public static MelonMod Load(Assembly assembly)
        {
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger(info.Name);
            mod.HarmonyInstance = new HarmonyLib.Harmony(assembly.GetName().Name);
            mod.OnInitializeMelon();
            return mod;
        }
    }

    //Prints to the console behind the mod's name
    public class MelonLogger
    {
        private readonly string _name;

        public MelonLogger(string name)
        {
            _name = name;
        }

        public void Msg(string text)
        {
            Console.WriteLine("[" + _name + "] " + text);
        }

        public void Warning(string text)
        {
            Console.WriteLine("[" + _name + "] Warning: " + text);
        }
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
        {
            return new MelonPreferences_Category(identifier);
        }
    }

    public class MelonPreferences_Category
    {
        private readonly string _identifier;
        //The lines of UserData/MelonPreferences.cfg in the game's folder, where the player's settings are saved
        private readonly string[] _saved;

        public MelonPreferences_Category(string identifier)
        {
            _identifier = identifier;
            string path = Path.Combine("UserData", "MelonPreferences.cfg");
            _saved = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        // The entry starts at the value saved as "identifier = value" under [category], else at the default
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName,
            string description)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T>();
            entry.Value = defaultValue;
            string section = null;
            foreach (string line in _saved)
            {
                string text = line.Trim();
                string[] pair = text.Split(new char[] { '=' }, 2);
                if (text.StartsWith("[")) section = text;
                else if (section == "[" + _identifier + "]" && pair.Length == 2 && pair[0].Trim() == identifier)
                    entry.Value = (T)Convert.ChangeType(pair[1].Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            return entry;
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value;
    }
}
