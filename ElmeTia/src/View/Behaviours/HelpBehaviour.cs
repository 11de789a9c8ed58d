/*
 * Opens a help page for the element under the mouse when the Help command fires. A class-level
 * binding on FrameworkElement routes ApplicationCommands.Help to this class. Both the enablement
 * check and the execution start at the element that WPFUtils.FindLastChildAtMousePosition returns.
 * They walk up the visual tree to the first element with a non-empty TopicId. HelpUrls turns that
 * topic into a Uri, which is handed to OpenLinkInBrowserCommand.
 */
using ElmeTia.Utilities;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using System;
using System.Windows;
using System.Windows.Input;

namespace ElmeTia.View.Behaviours
{
    public static class HelpBehaviour
    {
        private static readonly ICommand openLinkCommand = new OpenLinkInBrowserCommand();

        static HelpBehaviour()
        {
            // Runs once, on first use of the class, for example when XAML sets TopicId; from then
            // on every FrameworkElement handles the Help command through these two methods.
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            DependencyObject component = args.OriginalSource as DependencyObject;
            if (component == null)
                return;

            // When no ancestor has a topic, CanExecute stays false, so the command is disabled for
            // that element.
            if (CanFindUrl(component))
                args.CanExecute = true;
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            Uri url = FindUrl(args.OriginalSource as DependencyObject);

            if (openLinkCommand.CanExecute(url))
                openLinkCommand.Execute(url);
        }

        public static string GetTopicId(DependencyObject d)
        {
            return (string)d.GetValue(TopicIdProperty);
        }
        public static void SetTopicId(DependencyObject d, string value)
        {
            d.SetValue(TopicIdProperty, value);
        }
        public static readonly DependencyProperty TopicIdProperty =
            DependencyProperty.RegisterAttached("TopicId", typeof(string), typeof(HelpBehaviour));

        private static bool CanFindUrl(DependencyObject component)
        {
            component = WPFUtils.FindLastChildAtMousePosition(component);

            while (component != null)
            {
                if (!String.IsNullOrEmpty(GetTopicId(component)))
                    return true;

                component = System.Windows.Media.VisualTreeHelper.GetParent(component);
            }

            return false;
        }

        private static Uri FindUrl(DependencyObject component)
        {
            component = WPFUtils.FindLastChildAtMousePosition(component);

            string topic = GetTopicId(component);

            // Stops at the first ancestor with a non-empty topic, the same walk that CanFindUrl
            // performs.
            while (component != null && String.IsNullOrEmpty(topic))
            {
                component = System.Windows.Media.VisualTreeHelper.GetParent(component);
                topic = GetTopicId(component);
            }
            return HelpUrls.GetHelpUrl(topic);
        }
    }
}
