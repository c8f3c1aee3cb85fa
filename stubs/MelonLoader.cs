// Stand-in for MelonLoader, the mod loader, written from what the mod calls: its base class, its
// console logger and the attribute that registers a mod.
using System;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnUpdate() { }
    }

    public static class MelonLogger
    {
        public static void Msg(string txt) { Console.WriteLine(txt); }
        public static void Warning(string txt) { Console.WriteLine("[Warning] " + txt); }
        public static void Error(string txt) { Console.WriteLine("[Error] " + txt); }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }
}
