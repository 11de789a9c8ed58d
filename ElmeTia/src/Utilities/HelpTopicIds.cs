/*
 * Exposes help topic identifiers as static fields; its static constructor hands this type to
 * KeyInitialiser.Init.
 */
using DraneZa;

namespace ElmeTia.Utilities;

public static class HelpTopicIds
{
    #region Members

    public static readonly string HELP_HOME;

    #endregion Members

    #region Constructors

    static HelpTopicIds()
    {
        KeyInitialiser.Init(typeof(HelpTopicIds));
    }

    #endregion Constructors
}
