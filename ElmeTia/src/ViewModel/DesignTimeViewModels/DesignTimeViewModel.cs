/*
 * Base class for design-time view models. Its constructor points DraneZa's resource lookups at a
 * WPF resource dictionary. When a WPF application exists with no merged dictionaries, it also
 * merges DesignTimeResources.xaml so that lookups resolve in the designer.
 */
using System;
using System.Windows;
using DraneZa;

namespace ElmeTia.ViewModel.DesignTimeViewModels
{
    public class DesignTimeViewModel : IViewModel
    {
        public DesignTimeViewModel()
        {
            // This is assigned on every construction, replacing any dictionary set earlier.
            DraneZa.ResourceDictionary.TheResources = new WPFResourceDictionary();

            // A null Application.Current skips the merge. The count check adds the dictionary only
            // while none are merged, so repeated construction does not stack copies.
            if(Application.Current != null && Application.Current.Resources.MergedDictionaries.Count == 0)
            {
                var designResourceDictionary = new System.Windows.ResourceDictionary()
                {
                    Source = new Uri(@"pack://application:,,,/ElmeTia;component/Properties/DesignTimeResources.xaml", UriKind.Absolute),
                };

                Application.Current.Resources.MergedDictionaries.Add(designResourceDictionary);
            }
        }

    }
}
