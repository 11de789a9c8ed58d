using ElmeTia.Utilities;
using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Size the window to fit to its child panel.
    /// </summary>
    /// <remarks>
    /// SizeToContent (windows) does not interpret custom control sizing as part of its content.
    /// The window behaves weird when sizing up because it uses its 'default' width/height from design data.
    /// This behavior clears out the designer data and loads the window size where it should've been.
    /// </remarks>
    public class SizeWindowToChildPanelBehaviour : Behavior<Window>
    {
        protected override void OnAttached()
        {
            if (base.AssociatedObject != null)
            {
                base.OnAttached();
                base.AssociatedObject.Loaded += AssociatedObject_Loaded;
            }
        }

        protected override void OnDetaching()
        {
            if (base.AssociatedObject != null)
            {
                base.AssociatedObject.Loaded -= AssociatedObject_Loaded;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                // Throws when no Panel is found, which aborts the window's Loaded handling.
                var panel = WPFUtils.FindChild<Panel>(window);
                if(panel == null)
                {
                    throw new NotSupportedException("SizeWindowToChildPanelBehaviour requires a panel to be the first child.");
                }
                // Sizing to content is turned off so the explicit sizes set next are kept.
                window.SizeToContent = SizeToContent.Manual;
                window.Width = panel.Width;
                window.Height = panel.Height;

                // The panel's sizes are cleared only after the window has copied them, so the
                // panel then follows the window when it is resized.
                panel.ClearValue(FrameworkElement.WidthProperty);
                panel.ClearValue(FrameworkElement.HeightProperty);
            }
        }
    }
}
