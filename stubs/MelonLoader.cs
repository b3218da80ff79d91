/*
 * Stand-in for MelonLoader, the mod loader (a host program, not rebuilt here): only the members the
 * mod calls, plus MelonMod.Load, which does the loader's part for a mod assembly at game start.
 */
using System;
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
            return new MelonPreferences_Category();
        }
    }

    public class MelonPreferences_Category
    {
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName,
            string description)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T>();
            entry.Value = defaultValue;
            return entry;
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value;
    }
}
