/*
 * Keeps a ContentControl at a fixed width-to-height ratio inside its visual parent, sizing it to
 * the largest box that fits. The ratio is captured once on attach. It comes from the content
 * child's size when the control's own width or height is unset, and otherwise from the control
 * itself. After that, each SizeChanged of the parent recomputes the control's Width and Height.
 */
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Controls the aspect ratio of the first child content with respect to the size of the parent.
    /// </summary>
    /// <remarks>
    /// The first child within the content control should be the panel the controls the aspect ratio.
    /// This class is totally modified from this source: https://stackoverflow.com/questions/89918/maintain-a-consistent-aspect-ratio-in-a-resizable-grid#192832
    /// </remarks>
    public class FixedAspectRatioBehaviour : Behavior<ContentControl>
    {
        #region Declarations
        /// <summary>
        /// Width divided by height; for example, 400 by 300 gives about 1.333.
        /// </summary>
        private double aspectRatio;
        private FrameworkElement parentContainer;
        #endregion

        #region Behaviour

        protected override void OnAttached()
        {
            if (base.AssociatedObject != null)
            {
                base.OnAttached();

                bool ratioFromContent = false;

                // Preserve the read aspect ratio if components are not defined
                if (double.IsNaN(AssociatedObject.Width) || double.IsNaN(AssociatedObject.Height))
                {
                    // Only a FrameworkElement content has a Width and Height to read; any other
                    // content falls through to the control's own size.
                    FrameworkElement contentChild = AssociatedObject.Content as FrameworkElement;
                    if (contentChild != null)
                    {
                        this.aspectRatio = contentChild.Width / contentChild.Height;

                        // The ratio has already been read, so clearing the child's fixed size lets
                        // it stretch with the control once the control is resized.
                        contentChild.Width = double.NaN;
                        contentChild.Height = double.NaN;
                        ratioFromContent = true;
                    }
                }

                if (!ratioFromContent)
                {
                    this.aspectRatio = AssociatedObject.Width / AssociatedObject.Height;
                }

                // The parent is read once, here; if the control has no visual parent yet, no
                // resize handler is attached.
                this.parentContainer = VisualTreeHelper.GetParent(AssociatedObject) as FrameworkElement;
                if (this.parentContainer != null)
                {
                    this.parentContainer.SizeChanged += ParentContainer_SizeChanged;
                }
            }
        }

        protected override void OnDetaching()
        {
            if (this.parentContainer != null)
            {
                this.parentContainer.SizeChanged -= ParentContainer_SizeChanged;
            }

            if (base.AssociatedObject != null)
            {
                base.OnDetaching();
            }
        }

        #endregion

        private void ParentContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newWidth = e.NewSize.Width;
            double newHeight = e.NewSize.Height;

            // Example with a ratio of 4/3: a 1000x600 parent gives visualWidth 800, which is below
            // 1000, so the control becomes 800x600. A 600x600 parent gives 800, which is not below
            // 600, so the width becomes 600 and the height 0.75 * 600 = 450.
            double visualWidth = aspectRatio * newHeight;
            if (visualWidth < newWidth)
            {
                AssociatedObject.Width = visualWidth;
                AssociatedObject.Height = newHeight;
            }
            else
            {
                double childHeightWidthRelation = 1 / aspectRatio;
                AssociatedObject.Width = newWidth;
                AssociatedObject.Height = childHeightWidthRelation * newWidth;
            }
        }
    }
}
