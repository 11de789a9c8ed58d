/*
 * Turns a Return key press on the page into a bubbling PasswordSubmit routed event, so an ancestor
 * element can react to the submission without the page knowing about it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeTia.View {
    /// <summary>
    /// Interaction logic for ConfigureNetworkPage.xaml
    /// </summary>
    public partial class ConfigureNetworkPage : UserControl {
        /// <summary>
        /// Bubble routing sends the event up from this page through its ancestors, so any container
        /// that listens for PasswordSubmit receives it.
        /// </summary>
        public static readonly RoutedEvent PasswordSubmitEvent = EventManager.RegisterRoutedEvent("PasswordSubmit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfigureNetworkPage));
        public event RoutedEventHandler PasswordSubmit {
            add { AddHandler(PasswordSubmitEvent, value); }
            remove { RemoveHandler(PasswordSubmitEvent, value); }
        }

        public ConfigureNetworkPage() {
            InitializeComponent();
        }

        private void KeyDownSubmitForm(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return || e.Key == System.Windows.Input.Key.Return) {
                // Other keys raise nothing, and the arguments carry only the routed event, so
                // listeners get neither the key nor any password text.
                RoutedEventArgs newEventArgs = new RoutedEventArgs(ConfigureNetworkPage.PasswordSubmitEvent);
                RaiseEvent(newEventArgs);
            }
        }
    }
}
