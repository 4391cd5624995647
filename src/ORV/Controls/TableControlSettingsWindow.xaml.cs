/*
 * WPF dialog for table view and sorting settings that stores its own size, position and window
 * state in the registry. On the first size event it reads the saved bounds, falls back to a
 * centered default when no working area contains the saved corner, and applies them with
 * SetWindowPos. Later size events pull the window up when its bottom edge passes the working area
 * of its screen, skipping one pass after a DPI change. The click handlers edit the sort header
 * list of the TableSettingsVM set as DataContext and refresh the bound list by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrineLia.SyraRia;

namespace ORV.Controls
{
    /// <summary>
    /// Interaction logic for TableControlSettingsWindow.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public partial class TableControlSettingsWindow
    {
        /// <summary>
        /// Set by the first size event, so the registry restore runs once and later events take the
        /// bottom-edge correction branch.
        /// </summary>
        bool IsSizeInit = false;
        /// <summary>
        /// Raised by DPIChanged so the next size event skips the bottom-edge correction and only
        /// clears the flag.
        /// </summary>
        bool IsDpiChanged = false;
        /// <summary>
        /// Runs the restore at load with null arguments; the handler ignores both.
        /// </summary>
        private void TableControlSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TableControlSettingsWindow_SizeChangedLegacy(null, null);
        }
        //***Solve problem with restoring point (-32000, -32000):
        private void TableControlSettingsWindow_SizeChangedLegacy(object sender, EventArgs e)
        {
            // Each default is the registry value used when the key is missing, and the defaults
            // are capped to the primary screen's working area.
            if (!IsSizeInit)
            {
                IsSizeInit = true;
                IsDpiChanged = false;

                Rectangle r_screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                double newWidth = 700 / ScaleFactorBy96DPI;
                if (newWidth > r_screen.Width) newWidth = r_screen.Width;
                double width = newWidth;
                BrineLia.RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "TCSW_Width", ref width);
                double newHeight = 500 / ScaleFactorBy96DPI;
                if (newHeight > r_screen.Height) newHeight = r_screen.Height;
                double height = newHeight;
                BrineLia.RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "TCSW_Height", ref height);
                // Centers the window vertically on the primary working area. For a working area at
                // Y 0 with height 1040 and a height of 500, the top is 520 - 250 = 270.
                double newTop = r_screen.Y + r_screen.Height / 2.0 - height / 2.0;
                double top = newTop;
                BrineLia.RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "TCSW_Top", ref top);
                double newLeft = r_screen.X + (r_screen.Width / 2.0) - (width / 2);
                double left = newLeft;
                BrineLia.RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "TCSW_Left", ref left);

                // Only the saved top-left corner is tested. A corner outside every screen's
                // working area, such as a saved minimized position, falls back to the centered
                // defaults while keeping the saved size.
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)left, (int)top)))
                {
                    top = newTop;
                    left = newLeft;
                }

                IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                SetWindowPos(hwnd, IntPtr.Zero, (int)left, (int)top, (int)width, (int)height, SetWindowPosFlags.ASYNCWINDOWPOS);

                // The saved value is the enum's own ToString, so Enum.Parse can read it back.
                // Normal is used when the key is missing.
                string strState = WindowState.Normal.ToString();
                if (BrineLia.RegHelpers.ReadRegistryString(Properties.Settings.Default.RegMain, "TCSW_WindowState", ref strState))
                {
                    WindowState = (WindowState)Enum.Parse(typeof(WindowState), strState);
                }
                else
                {
                    WindowState = WindowState.Normal;
                }
            }
            else
            {
                if (!IsDpiChanged)
                {
                    var screenWhereRestoreHappened = System.Windows.Forms.Screen.AllScreens.
                        SingleOrDefault(s => s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));

                    if (screenWhereRestoreHappened != null)
                    {
                        // Moves the window up so its bottom meets the bottom of the working area
                        // of the screen holding its corner. For a working area at Y 0 with height
                        // 1040 and a window 500 high at top 700, the new top is 1040 - 500 = 540.
                        if (WindowPosLegacy.Top + WindowPosLegacy.Height > screenWhereRestoreHappened.WorkingArea.Y + screenWhereRestoreHappened.WorkingArea.Height)
                        {
                            var newTop = screenWhereRestoreHappened.WorkingArea.Y + screenWhereRestoreHappened.WorkingArea.Height - WindowPosLegacy.Height;
                            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                            SetWindowPos(hwnd, IntPtr.Zero, WindowPosLegacy.Left, newTop, WindowPosLegacy.Width, WindowPosLegacy.Height, SetWindowPosFlags.ASYNCWINDOWPOS);
                        }
                    }
                }
                else
                {
                    IsDpiChanged = false;
                }
            }

        }
        public TableControlSettingsWindow()
        {
            InitializeComponent();
            BrineLia.BrabevelWPF.ButtonsHider.CreateHider(this);
            InitHelper();
            // Converts the Windows Forms ButtonFace system color into a WPF brush so the window
            // matches system button surfaces.
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(System.Drawing.SystemColors.ButtonFace.A,
                                            System.Drawing.SystemColors.ButtonFace.R,
                                            System.Drawing.SystemColors.ButtonFace.G,
                                            System.Drawing.SystemColors.ButtonFace.B));
        }

        /// <summary>
        /// The size handler must be attached, and the DPI flag set, before the window loads and the
        /// first restore runs.
        /// </summary>
        private void InitHelper()
        {
            SizeChangedLegacy += TableControlSettingsWindow_SizeChangedLegacy;
            DPIChanged += (e, a) => { IsDpiChanged = true; };
            Loaded += TableControlSettingsWindow_Loaded;
        }

        /// <summary>
        /// Bindable flags that each default to false.
        /// </summary>
        public static readonly DependencyProperty IsDefaultViewProperty =
            DependencyProperty.Register("IsDefaultView", typeof(bool), typeof(TableControlSettingsWindow), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsDefaultSortingProperty =
            DependencyProperty.Register("IsDefaultSorting", typeof(bool), typeof(TableControlSettingsWindow), new UIPropertyMetadata(false));

        public bool IsDefaultView
        {
            get { return (bool)GetValue(IsDefaultViewProperty); }
            set { SetValue(IsDefaultViewProperty, value); }
        }
        public bool IsDefaultSorting
        {
            get { return (bool)GetValue(IsDefaultSortingProperty); }
            set { SetValue(IsDefaultSortingProperty, value); }
        }
        private void AxisComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Sets a true dialog result for ShowDialog callers. Cancel closes without setting one,
        /// which ShowDialog reports as false.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Ticks every column in the bound view model's column list; does nothing if DataContext is
        /// not a TableSettingsVM.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as TableSettingsVM;
            if (vm != null)
            {
                foreach (var info in vm.TableInfoObj.ShowColumns)
                {
                    info.IsChecked = true;
                }
            }
        }

        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as TableSettingsVM;
            if (vm != null)
            {
                foreach (var info in vm.TableInfoObj.ShowColumns)
                {
                    info.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// The button's Tag carries the sort header name. The first header with that name is
        /// removed, and the choices of the add combo are then rebuilt. First throws if no header
        /// has that name.
        /// </summary>
        private void SortItemDelete_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var sName = btn.Tag.ToString();
            var header = (DataContext as TableSettingsVM).TableInfoObj.
                                SortHeaders.Where(item => item.Name == sName).First();
            (DataContext as TableSettingsVM).TableInfoObj.SortHeaders.Remove(header);
            (DataContext as TableSettingsVM).UpdateCombo();
            lstSort.Items.Refresh();
        }

        /// <summary>
        /// Shows the hidden attribute combo already opened, so one click starts the choice.
        /// </summary>
        private void AddNewSortItem_Click(object sender, RoutedEventArgs e)
        {
            cmbAdd.Visibility = Visibility.Visible;
            cmbAdd.IsDropDownOpen = true;
        }

        /// <summary>
        /// Resetting SelectedIndex to -1 also raises the selection handler, which returns early for
        /// a negative index and so adds nothing.
        /// </summary>
        private void AttributesDropDown_Closed(object sender, EventArgs e)
        {
            cmbAdd.Visibility = Visibility.Collapsed;
            cmbAdd.SelectedIndex = -1;
            (DataContext as TableSettingsVM).UpdateCombo();
        }

        /// <summary>
        /// Each chosen attribute is added as a new ascending sort header, and the list is refreshed
        /// so the new entry appears.
        /// </summary>
        private void AttributesDropDown_Selected(object sender, RoutedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo.SelectedIndex < 0) return;
            var currentItem = combo.SelectedItem.ToString();
            var DC = DataContext as TableSettingsVM;
            DC.TableInfoObj.SortHeaders.Add(new TableHelper.SortHeader()
            {
                Name = currentItem,
                Direction = ListSortDirection.Ascending
            });
            lstSort.Items.Refresh();
            DC.HaveItems = true;
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            var DC = DataContext as TableSettingsVM;
            DC.TableInfoObj.SortHeaders.Clear();
            DC.UpdateCombo();
            lstSort.Items.Refresh();
            DC.HaveItems = true;
        }

        /// <summary>
        /// Saves the bounds from WindowPosLegacy and the current state under the same keys the
        /// restore reads, before the base class handles closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            BrineLia.RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "TCSW_Height", WindowPosLegacy.Height.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "TCSW_Width", WindowPosLegacy.Width.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "TCSW_Top", WindowPosLegacy.Top.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "TCSW_Left", WindowPosLegacy.Left.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "TCSW_WindowState", WindowState.ToString());

            base.OnClosing(e);
        }
    }

}
