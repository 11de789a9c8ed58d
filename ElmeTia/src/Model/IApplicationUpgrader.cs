/*
 * Single-method contract for running an application upgrade.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;

namespace ElmeTia.Model
{
    public interface IApplicationUpgrader
    {
        void ApplicationUpgrade();
    }
}
