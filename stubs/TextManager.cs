// Stand-in for the host modeling framework: its text manager.
using System;
using System.Resources;

namespace Syrofen.Support.Support
{
    /// <summary>
    /// Gives the strings of the string resources (.resx) embedded in the loaded assemblies.
    /// </summary>
    public class TextManager
    {
        public static TextManager Current { get; } = new TextManager();

        /// <summary>
        /// The string of that name, or null when no loaded assembly has it.
        /// </summary>
        public string this[string key]
        {
            get
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    foreach (string resourceName in assembly.GetManifestResourceNames())
                    {
                        if (!resourceName.EndsWith(".resources"))
                            continue;
                        string text = new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly).GetString(key);
                        if (text != null)
                            return text;
                    }
                }
                return null;
            }
        }
    }
}
