/*
 * Loads each String element of a XAML resource file into a dictionary keyed by its x:Key and
 * answers the IResourceDictionary indexer from it. The module initializer runs when the test
 * assembly loads. It finds the repository by climbing from the assembly's folder and installs the
 * loaded dictionary in the static DraneZa slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using DraneZa;

namespace ElmeTia.Tests.Support
{
    /// <summary>
    /// The program's string dictionary (Strings.xaml), read without WPF and installed as
    /// ResourceDictionary.TheResources before any test runs.
    /// </summary>
    public class TestStrings : IResourceDictionary
    {
        private readonly Dictionary<string, string> texts;

        private TestStrings(string path)
        {
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Only direct children of the root whose local name is String are read. A repeated
            // key, or an element without x:Key (which gives a null key), makes ToDictionary throw.
            texts = XDocument.Load(path).Root.Elements()
                .Where(element => element.Name.LocalName == "String")
                .ToDictionary(element => (string)element.Attribute(xaml + "Key"), element => element.Value);
        }

        /// <summary>
        /// An unknown key yields null rather than an exception; a key that is not a string makes
        /// the cast throw.
        /// </summary>
        public object this[object key] => texts.TryGetValue((string)key, out var text) ? text : null;

        public static string RepositoryRoot
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                // Climbs one parent at a time from the assembly folder until a folder holding
                // ElmeTia.slnx is found.
                while (!File.Exists(Path.Combine(folder.FullName, "ElmeTia.slnx")))
                {
                    folder = folder.Parent;
                }
                return folder.FullName;
            }
        }

        [ModuleInitializer]
        internal static void Install()
        {
            DraneZa.ResourceDictionary.TheResources = new TestStrings(Path.Combine(RepositoryRoot, "ElmeTia", "src", "Resources", "Strings.xaml"));
        }
    }
}
