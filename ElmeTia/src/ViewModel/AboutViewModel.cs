/*
 * Supplies the About view's bindable values: a link-opening command, the current year from the
 * local clock, and a version label made of a resource string and CommonApp.VersionStr joined by a
 * space.
 */
using System;
using System.Windows;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Product;
using ElmeTia.Utilities;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel;
using DraneZa;
using System.Windows.Input;
using ElmeTia.Resources;
namespace ElmeTia.ViewModel
{
    public class AboutViewModel : IAboutViewModel
    {
        public ICommand OpenLinkCommand { get; } = new OpenLinkInBrowserCommand();

        public string Year => DateTime.Today.Year.ToString();
        public string ApplicationVersionString => ResManager.GetString(StrKeys.IDS_VERSION_LABEL) + " " + CommonApp.VersionStr;

        public AboutViewModel()
        {

        }
    }
}
