// Stand-in for the Xceed.Wpf.Toolkit library, written from this program's calls.
// Covers: Wizard (pages as items, CurrentPage, the Next event with CancelRoutedEventArgs), the
// commands its Back/Next/Finish/Cancel buttons use, and the XAML namespace
// http://schemas.xceed.com/wpf/xaml/toolkit.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Core;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Core")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The commands of the wizard's buttons; the wizard handles them.
    /// </summary>
    public static class WizardCommands
    {
        public static readonly RoutedUICommand Back = new RoutedUICommand("< Back", nameof(Back), typeof(WizardCommands));
        public static readonly RoutedUICommand Next = new RoutedUICommand("Next >", nameof(Next), typeof(WizardCommands));
        public static readonly RoutedUICommand Finish = new RoutedUICommand("Finish", nameof(Finish), typeof(WizardCommands));
        public static readonly RoutedUICommand Cancel = new RoutedUICommand("Cancel", nameof(Cancel), typeof(WizardCommands));
    }

    /// <summary>
    /// Shows one <see cref="WizardPage"/> at a time with Back, Next, Finish and Cancel buttons
    /// (look in Themes/Generic.xaml). The pages are its items; the first becomes current. Next
    /// goes to the current page's NextPage, or else to the following item; Back to the page Next
    /// came from. Next raises its event first, and a handler that sets Cancel stops it. Finish
    /// (enabled on a page with nowhere further to go) and Cancel close the window holding the
    /// wizard.
    /// </summary>
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            nameof(CurrentPage), typeof(WizardPage), typeof(Wizard),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentPageChanged, CoerceCurrentPage));

        public static readonly RoutedEvent NextEvent = EventManager.RegisterRoutedEvent(
            nameof(Next), RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));

        /// <summary>
        /// Pages left by Next, most recent on top, for Back.
        /// </summary>
        private readonly Stack<WizardPage> history = new Stack<WizardPage>();

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            CommandBindings.Add(new CommandBinding(WizardCommands.Back, (s, e) => GoBack(), (s, e) => e.CanExecute = PreviousPageOf(CurrentPage) != null));
            CommandBindings.Add(new CommandBinding(WizardCommands.Next, (s, e) => GoNext(), (s, e) => e.CanExecute = NextPageOf(CurrentPage) != null && CurrentPage.CanSelectNextPage));
            CommandBindings.Add(new CommandBinding(WizardCommands.Finish, (s, e) => CloseWindow(), (s, e) => e.CanExecute = CurrentPage != null && NextPageOf(CurrentPage) == null));
            CommandBindings.Add(new CommandBinding(WizardCommands.Cancel, (s, e) => CloseWindow(), (s, e) => e.CanExecute = true));
        }

        public WizardPage CurrentPage
        {
            get => (WizardPage)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        public event CancelRoutedEventHandler Next
        {
            add => AddHandler(NextEvent, value);
            remove => RemoveHandler(NextEvent, value);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (CurrentPage != null && !Items.Contains(CurrentPage))
            {
                SetCurrentValue(CurrentPageProperty, null);
            }
            CoerceValue(CurrentPageProperty);
        }

        /// <summary>
        /// No page (for example a bound view model property that starts null) means the first page.
        /// </summary>
        private static object CoerceCurrentPage(DependencyObject d, object value)
        {
            return value ?? ((Wizard)d).Items.OfType<WizardPage>().FirstOrDefault();
        }

        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private WizardPage NextPageOf(WizardPage page)
        {
            if (page == null)
            {
                return null;
            }
            if (page.NextPage != null)
            {
                return page.NextPage;
            }
            return Items.OfType<WizardPage>().SkipWhile(item => item != page).Skip(1).FirstOrDefault();
        }

        private WizardPage PreviousPageOf(WizardPage page)
        {
            if (page == null)
            {
                return null;
            }
            if (history.Count > 0)
            {
                return history.Peek();
            }
            return Items.OfType<WizardPage>().TakeWhile(item => item != page).LastOrDefault();
        }

        /// <summary>
        /// Raises the event; true when no handler cancelled it.
        /// </summary>
        private bool Raise(RoutedEvent routedEvent)
        {
            var args = new CancelRoutedEventArgs(routedEvent, this);
            RaiseEvent(args);
            return !args.Cancel;
        }

        private void GoNext()
        {
            var next = NextPageOf(CurrentPage);
            if (next == null || !Raise(NextEvent))
            {
                return;
            }
            history.Push(CurrentPage);
            SetCurrentValue(CurrentPageProperty, next);
        }

        private void GoBack()
        {
            var previous = PreviousPageOf(CurrentPage);
            if (previous == null)
            {
                return;
            }
            if (history.Count > 0 && history.Peek() == previous)
            {
                history.Pop();
            }
            SetCurrentValue(CurrentPageProperty, previous);
        }

        private void CloseWindow()
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
