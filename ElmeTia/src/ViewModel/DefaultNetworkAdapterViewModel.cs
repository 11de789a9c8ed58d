/*
 * Adapter entry whose display text is the resource default label, read on every access.
 */
using DraneZa;

namespace ElmeTia.ViewModel
{
    public class DefaultNetworkAdapterViewModel : NetworkAdapterViewModel
    {
        public override string DisplayString => ResManager.GetString(StrKeys.IDS_DEFAULT);
    }
}
