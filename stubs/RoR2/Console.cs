// Stand-in for the game (RoR2), not the real library: console commands, found by their attribute
// in the loaded assemblies and run by name.
using System;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum ConVarFlags
    {
        None = 0
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText;
    }

    public struct ConCommandArgs
    {
    }

    /// <summary>The developer console's stand-in.</summary>
    public static class CommandConsole
    {
        /// <summary>Runs the static method whose [ConCommand] has this name, or says there is none.</summary>
        public static void Submit(string commandName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, type => type != null);
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var command = method.GetCustomAttribute<ConCommandAttribute>();
                        if (command != null && command.commandName == commandName)
                        {
                            method.Invoke(null, new object[] { new ConCommandArgs() });
                            return;
                        }
                    }
                }
            }
            Debug.Log($"Unknown command: {commandName}");
        }
    }
}
