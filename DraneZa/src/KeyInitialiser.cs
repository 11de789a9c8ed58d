using System;
using System.Reflection;

namespace DraneZa
{
    /// <summary>
    /// Class for initialising the static keys in DraneZa/StrKeys.cs
    ///
    /// DO NOT DELETE OR REFACTOR THIS CLASS. DO NOT ADD THIS CLASS TO OUTSIDE SUBMODULES.
    /// </summary>
    public static class KeyInitialiser
    {
        /// <summary>
        /// This function sets the value of the public static string fields in the supplied class with a value that is
        /// identical to the field name.
        /// </summary>
        /// <param name="keyClass">The <see cref="Type" /> to be processed.</param>
        public static void Init(Type keyClass)
        {
            // Only public static fields are picked up, so private, internal or instance fields in
            // keyClass keep their values.
            var fields = keyClass.GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (var f in fields)
            {
                // Fields of any other type are skipped, so a key class may also hold non-string
                // members.
                if (f.FieldType == typeof(String))
                {
                    // The target is null because the fields are static; afterwards each field
                    // holds its own name, e.g. IMG_BRAND_LOGO == "IMG_BRAND_LOGO".
                    f.SetValue(null, f.Name);
                }
            }
        }
    }
}
