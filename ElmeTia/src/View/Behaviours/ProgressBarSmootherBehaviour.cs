using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Makes the progress bar progress bar slide when it changes its value.
    /// </summary>
    /// <remarks>
    /// Behavior makes the progress bar look nicer by sliding the bar when it progresses.
    /// This is taken from these resources on the internet: https://stackoverflow.com/questions/3620827/how-to-smoothly-rotate-the-turntable
    /// </remarks>
    public static class ProgressBarSmootherBehaviour
    {
        /// <summary>
        /// Bind progress to SmoothValue instead of Value. Each change then animates
        /// ProgressBar.Value from the old to the new value over 250 ms.
        /// </summary>
        public static readonly DependencyProperty SmoothValueProperty =
            DependencyProperty.RegisterAttached("SmoothValue", typeof(double), typeof(ProgressBarSmootherBehaviour),
            new PropertyMetadata(0.0, new PropertyChangedCallback(ProgressValueChanging)));
        public static double GetSmoothValue(DependencyObject obj)
        {
            return (double)obj.GetValue(SmoothValueProperty);
        }
        public static void SetSmoothValue(DependencyObject obj, double value)
        {
            obj.SetValue(SmoothValueProperty, value);
        }
        private static void ProgressValueChanging(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation((double)e.OldValue,(double)e.NewValue,TimeSpan.FromMilliseconds(250));
            var bar = obj as ProgressBar;
            // The animation uses the default HoldEnd fill, so it keeps holding the final value and
            // overrides any Value set directly on the bar.
            bar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.Compose);
        }
    }
}
