// Stand-in for the Xceed.Wpf.Toolkit library, written from this program's calls.
// Covers: WizardPage (Name, Title, Description, NextPage, CanSelectNextPage, content).
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// One page of a <see cref="Wizard"/>: a title, a description and content. Its look comes
    /// from Themes/Generic.xaml.
    /// </summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(WizardPage), new PropertyMetadata(null));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(WizardPage), new PropertyMetadata(null));

        public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register(
            nameof(NextPage), typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null));

        public static readonly DependencyProperty CanSelectNextPageProperty = DependencyProperty.Register(
            nameof(CanSelectNextPage), typeof(bool), typeof(WizardPage), new PropertyMetadata(true));

        static WizardPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(WizardPage)));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// The page Next goes to. Null (the default) means the next page in the wizard's order.
        /// </summary>
        public WizardPage NextPage
        {
            get => (WizardPage)GetValue(NextPageProperty);
            set => SetValue(NextPageProperty, value);
        }

        /// <summary>
        /// Whether Next is enabled on this page (true by default).
        /// </summary>
        public bool CanSelectNextPage
        {
            get => (bool)GetValue(CanSelectNextPageProperty);
            set => SetValue(CanSelectNextPageProperty, value);
        }
    }
}
