/*
 * Lets XAML bind view-model commands to the drag-and-drop and double-click events of DataGridRow
 * elements that show SftpFileViewModel items. Each attached property's change callback subscribes
 * a lambda on the row. The lambda builds an argument object from the row's DataContext and the
 * drag data, checks CanExecute, then executes the bound command. Drop and double-click also wrap
 * the arguments with the Device of the parent window's IManageDeviceDesignsViewModel.
 * ClickDragStart records the press point in one static field shared by every row, and
 * DragMouseMove starts a drag once the mouse has moved far enough from it.
 */
using ElmeTia.Utilities;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands.ManageDevices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeTia.View.Behaviours
{
    /// <summary>
    /// Args used to identify which file and folder are being dragged in the UI.
    /// </summary>
    public class SftpFileDragArgs
    {
        /// <summary>
        /// The file being dragged, read from the drag data; null when the drag carries no
        /// SftpFileViewModel.
        /// </summary>
        public SftpFileViewModel DraggedFile { get; set; }
        /// <summary>
        /// The file shown by the row under the pointer, taken from that row's DataContext; null
        /// when the row holds something else.
        /// </summary>
        public SftpFileViewModel TargetFile { get; set; }

        /// <summary>
        /// Either argument may be null, so commands receiving this object must check both before
        /// using them.
        /// </summary>
        public SftpFileDragArgs(SftpFileViewModel draggedFile, SftpFileViewModel targetFile)
        {
            this.DraggedFile = draggedFile;
            this.TargetFile = targetFile;
        }
    }

    /// <summary>
    /// Flags method to set when creating custom data grid behaviors.
    /// </summary>
    /// <remarks>
    /// This class is custom made for dataGridRows to abuse the events.Also, this made up of a bunch of modified behaviors from these links:
    /// 1. https://stackoverflow.com/questions/2590621/datagridrow-indendation
    /// 2. https://stackoverflow.com/questions/19562220/drag-and-drop-in-wpf-datagrid
    /// 3. https://stackoverflow.com/questions/3234192/how-to-bind-on-wpf-datagrid-mouse-double-click-event
    /// </remarks>
    internal static class FileDataGridBehaviours
    {
        /// <summary>
        /// Each property is attached to a DataGridRow, and its change callback does the wiring, so
        /// assigning a value is what turns the behaviour on for that row.
        /// </summary>
        public static DependencyProperty DropCommandProperty = DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(FileDataGridBehaviours), new UIPropertyMetadata(null, OnDropCommandChanged));
        public static DependencyProperty DragEnterCommandProperty = DependencyProperty.RegisterAttached("DragEnterCommand", typeof(ICommand), typeof(FileDataGridBehaviours), new UIPropertyMetadata(null, OnDragEnterCommandChanged));
        public static DependencyProperty DragLeaveCommandProperty = DependencyProperty.RegisterAttached("DragLeaveCommand", typeof(ICommand), typeof(FileDataGridBehaviours), new UIPropertyMetadata(null, OnDragLeaveCommandChanged));
        public static DependencyProperty MouseDoubleClickCommandProperty = DependencyProperty.RegisterAttached("MouseDoubleClickCommand", typeof(ICommand), typeof(FileDataGridBehaviours), new UIPropertyMetadata(null, OnMouseDoubleClickCommandChanged));
        /// <summary>
        /// ClickDragStart and DragMouseMove are typed object and their values are not read
        /// anywhere; a change away from the null default is only a trigger to attach the mouse
        /// handler.
        /// </summary>
        public static DependencyProperty ClickDragStartProperty = DependencyProperty.RegisterAttached("ClickDragStart", typeof(object), typeof(FileDataGridBehaviours), new UIPropertyMetadata(null, OnClickDragStartChanged));
        public static DependencyProperty DragMouseMoveProperty = DependencyProperty.RegisterAttached("DragMouseMove", typeof(object), typeof(FileDataGridBehaviours), new UIPropertyMetadata(null, OnDragMouseMoveChanged));

        public static void SetClickDragStart(DataGridRow dataGridRow, object value)
        {
            dataGridRow.SetValue(ClickDragStartProperty, value);
        }
        public static object GetClickDragStart(DataGridRow dataGridRow)
        {
            return dataGridRow.GetValue(ClickDragStartProperty);
        }

        public static void SetDragMouseMove(DataGridRow dataGridRow, object value)
        {
            dataGridRow.SetValue(DragMouseMoveProperty, value);
        }
        public static object GetDragMouseMove(DataGridRow dataGridRow)
        {
            return dataGridRow.GetValue(DragMouseMoveProperty);
        }

        public static void SetDropCommand(DataGridRow dataGridRow, ICommand value)
        {
            dataGridRow.SetValue(DropCommandProperty, value);
        }
        public static ICommand GetDropCommand(DataGridRow dataGridRow)
        {
            return dataGridRow.GetValue(DropCommandProperty) as ICommand;
        }

        public static void SetDragEnterCommand(DataGridRow dataGridRow, ICommand value)
        {
            dataGridRow.SetValue(DragEnterCommandProperty, value);
        }
        public static ICommand GetDragEnterCommand(DataGridRow dataGridRow)
        {
            return dataGridRow.GetValue(DragEnterCommandProperty) as ICommand;
        }

        public static void SetDragLeaveCommand(DataGridRow dataGridRow, ICommand value)
        {
            dataGridRow.SetValue(DragLeaveCommandProperty, value);
        }
        public static ICommand GetDragLeaveCommand(DataGridRow dataGridRow)
        {
            return dataGridRow.GetValue(DragLeaveCommandProperty) as ICommand;
        }

        public static void SetMouseDoubleClickCommand(DataGridRow dataGridRow, ICommand value)
        {
            dataGridRow.SetValue(MouseDoubleClickCommandProperty, value);
        }
        public static ICommand GetMouseDoubleClickCommand(DataGridRow dataGridRow)
        {
            return dataGridRow.GetValue(MouseDoubleClickCommandProperty) as ICommand;
        }

        /// <summary>
        /// Subscribes to the row's Drop event once a non-null command is assigned; null commands
        /// and targets that are not DataGridRow are ignored.
        /// </summary>
        private static void OnDropCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var command = e.NewValue as ICommand;
            if (command != null)
            {
                var dataGridRow = depObj as DataGridRow;
                if (dataGridRow != null)
                {
                    dataGridRow.Drop += (sender, args) =>
                    {
                        // The device comes from the parent window's DataContext because the row's
                        // DataContext is the target file. If there is no window or its DataContext
                        // is not IManageDeviceDesignsViewModel, the drop does nothing.
                        var parentWindow = WPFUtils.GetParentWindow(depObj);
                        if (parentWindow != null)
                        {
                            var viewModel = parentWindow.DataContext as IManageDeviceDesignsViewModel;
                            if (viewModel != null)
                            {
                                var draggedFile = args.Data.GetData(typeof(SftpFileViewModel)) as SftpFileViewModel;
                                var targetFile = dataGridRow.DataContext as SftpFileViewModel;
                                var dragArgs = new SftpFileDragArgs(draggedFile, targetFile);
                                // Drop commands receive DeviceSftpFileDragValues, while enter and
                                // leave commands receive the bare SftpFileDragArgs, so each
                                // command must expect the parameter type of the event it is bound
                                // to.
                                var values = new DeviceSftpFileDragValues(viewModel.Device, dragArgs);

                                if (command.CanExecute(values))
                                {
                                    command.Execute(values);
                                }
                            }
                        }
                    };
                }
            }
        }

        private static void OnDragEnterCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var command = e.NewValue as ICommand;
            if (command != null)
            {
                var dataGridRow = depObj as DataGridRow;
                if (dataGridRow != null)
                {
                    // Enter and leave need no device, so they skip the window lookup and pass the
                    // drag arguments straight to the command.
                    dataGridRow.DragEnter += (sender, args) =>
                    {
                        var draggedFile = args.Data.GetData(typeof(SftpFileViewModel)) as SftpFileViewModel;
                        var targetFile = dataGridRow.DataContext as SftpFileViewModel;
                        var dragArgs = new SftpFileDragArgs(draggedFile, targetFile);

                        if (command.CanExecute(dragArgs))
                        {
                            command.Execute(dragArgs);
                        }
                    };
                }
            }
        }

        private static void OnDragLeaveCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var command = e.NewValue as ICommand;
            if (command != null)
            {
                var dataGridRow = depObj as DataGridRow;
                if (dataGridRow != null)
                {
                    dataGridRow.DragLeave += (sender, args) =>
                    {
                        var draggedFile = args.Data.GetData(typeof(SftpFileViewModel)) as SftpFileViewModel;
                        var targetFile = dataGridRow.DataContext as SftpFileViewModel;
                        var dragArgs = new SftpFileDragArgs(draggedFile, targetFile);
                        if (command.CanExecute(dragArgs))
                        {
                            command.Execute(dragArgs);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Double-click sends DeviceSftpFileValues holding the window's device and the clicked
        /// row's file; there is no dragged file in this case.
        /// </summary>
        private static void OnMouseDoubleClickCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var command = e.NewValue as ICommand;
            if (command != null)
            {
                var dataGridRow = depObj as DataGridRow;
                if (dataGridRow != null)
                {
                    dataGridRow.MouseDoubleClick += (sender, args) =>
                    {
                        var parentWindow = WPFUtils.GetParentWindow(depObj);
                        if (parentWindow != null)
                        {
                            var viewModel = parentWindow.DataContext as IManageDeviceDesignsViewModel;
                            if (viewModel != null)
                            {
                                var targetFile = dataGridRow.DataContext as SftpFileViewModel;
                                var values = new DeviceSftpFileValues(viewModel.Device, targetFile);

                                if (command.CanExecute(values))
                                {
                                    command.Execute(values);
                                }
                            }
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Press point shared by all rows, measured against the window root because GetPosition is
        /// given null; null means no drag is pending.
        /// </summary>
        private static Point? dragStartPoint = null;
        private static void OnClickDragStartChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var dataGridRow = depObj as DataGridRow;
            if (dataGridRow != null)
            {
                // Uses the preview event so the point is captured even when the row or its cells
                // handle the click themselves.
                dataGridRow.PreviewMouseLeftButtonDown += (sender, args) =>
                {
                    dragStartPoint = args.GetPosition(null);
                };
            }
        }

        private static void OnDragMouseMoveChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var dataGridRow = (depObj as DataGridRow);
            if(dataGridRow != null)
            {
                dataGridRow.PreviewMouseMove += (sender, args) =>
                {
                    // Nothing happens until a row has recorded a press.
                    if(dragStartPoint != null)
                    {
                        var point = args.GetPosition(null);
                        // Example: a press at (100, 50) and the pointer now at (103, 58) give a
                        // diff of (-3, -8). With a vertical minimum of 4, the Y test passes and a
                        // drag begins. The sign of the diff does not matter because both axes go
                        // through Math.Abs.
                        var diff = dragStartPoint.Value - point;
                        if (args.LeftButton == MouseButtonState.Pressed)
                        {
                            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                            {
                                var draggedFile = dataGridRow.DataContext as SftpFileViewModel;
                                // Rows whose file has IsEditing set are not dragged, so mouse
                                // movement during an edit stays with the editor.
                                if (draggedFile != null && !draggedFile.IsEditing)
                                {
                                    // The data is stored under the file's runtime type; the Drop,
                                    // DragEnter and DragLeave handlers read it back with
                                    // typeof(SftpFileViewModel).
                                    var dragData = new DataObject(draggedFile.GetType(), draggedFile);
                                    // DoDragDrop returns only after the drag ends, so the point is
                                    // cleared afterwards. Clearing it stops later mouse moves from
                                    // starting a second drag from the same press.
                                    DragDrop.DoDragDrop(dataGridRow, dragData, DragDropEffects.Move);
                                    dragStartPoint = null;
                                }
                            }
                        }
                    }
                };
            }
        }
    }
}
