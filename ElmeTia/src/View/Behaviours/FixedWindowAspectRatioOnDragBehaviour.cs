using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Behavior that converges windows toward the original aspect ratio when resized with the drag handles.
    /// </summary>
    /// <remarks>
    /// I dont know why but WPF is SO bad when sizing dynamically that I had to make a behavior to handle this.
    /// This behavior registers a custom callback on the parent window that process the target size as it tries to change. This allows us to converge the height and width to a specified ratio.
    /// This library is taken from any medium on the web or stackoverflow that has a direct or indirect reference to this article: https://www.codeproject.com/Articles/24526/WPF-Maintain-AspectRatio-when-Resizing-a-Window
    /// </remarks>
    public class FixedWindowAspectRatioOnDragBehaviour : Behavior<Window>
    {
        #region Declarations
        /// <summary>
        /// This struct mirrors the Win32 WINDOWPOS structure that lParam points to. It is
        /// marshalled with sequential layout, so field order and types must stay as they are.
        /// </summary>
        private struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        [Flags]
        enum SWP
        {
            /// <summary>
            /// These are the Win32 SWP_NOMOVE and WM_WINDOWPOSCHANGING values.
            /// </summary>
            NoMove = 0x0002,
        }

        enum WM
        {
            WINDOWPOSCHANGING = 0x0046,
        }

        /// <summary>
        /// Width divided by height, captured at Loaded. For example, 800 x 600 gives 1.333.
        /// </summary>
        private double aspectRatio;
        private HwndSource hwndSource;
        #endregion
        protected override void OnAttached()
        {
            if(base.AssociatedObject != null)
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

            if(hwndSource != null)
            {
                hwndSource.RemoveHook(DragHook);
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            if(window != null)
            {
                this.aspectRatio = window.Width / window.Height;
                // A window has an HwndSource only once its handle exists. That is why the hook is
                // added on Loaded rather than in OnAttached.
                this.hwndSource = PresentationSource.FromVisual(window) as HwndSource;
                hwndSource.AddHook(DragHook);
            }
        }

        /// <summary>
        /// Processes the target position with the aspect ratio.
        /// </summary>
        private IntPtr DragHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_WINDOWPOSCHANGING arrives before every move or resize. Rewriting the proposed
            // WINDOWPOS changes the size Windows applies.
            if (msg == (int)WM.WINDOWPOSCHANGING)
            {
                WINDOWPOS position = (WINDOWPOS)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                // Changes flagged NoMove are passed through unchanged.
                if ((position.flags & (int)SWP.NoMove) != 0)
                    return IntPtr.Zero;

                if (HwndSource.FromHwnd(hwnd).RootVisual == null)
                {
                    return IntPtr.Zero;
                }

                ConvergeToRatio(ref position);
                // The adjusted struct is copied back into the buffer Windows reads. Setting
                // handled stops further hooks and default processing for this message.
                System.Runtime.InteropServices.Marshal.StructureToPtr(position, lParam, true);
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Uses the target position and forces a converging to the assigned aspect ratio.
        /// </summary>
        private void ConvergeToRatio(ref WINDOWPOS position)
        {
            // This projects the proposed (cx, cy) onto the line width = ratio * height. For
            // example, with a ratio of 2, a proposed 1000 x 400 gives heightDelta 2400, width 960
            // and height 480.
            var heightDelta = position.cy + this.aspectRatio * position.cx;
            var width = (this.aspectRatio * heightDelta) / (1 + (this.aspectRatio * this.aspectRatio));
            var height = heightDelta - (this.aspectRatio * width);

            // Casting truncates, so the result can be a pixel off the exact ratio.
            position.cx = (int)width;
            position.cy = (int)height;
        }
    }
}
