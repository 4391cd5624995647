/*
 * Runs a chart settings dialog that remembers its size, position and window state in the registry
 * between openings. On the first Loaded or size-changed call, it builds a default size scaled by
 * the DPI factor and lets stored registry values replace it. If the stored top-left corner is on
 * no screen, it centres the window on the primary screen instead. Later size changes pull the
 * window up when its bottom edge falls below its screen's working area, except for the first one
 * after a DPI change. OnClosing writes the values back, and OK can also save the function
 * selector.
 */
using ORV.Properties;
using BrineLia.SyraRia;
using BrineLia.BrabevelWPF;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NetStgManaged;
using System.Windows.Media;
using System.ComponentModel;

namespace ORV.Controls
{
    /// <summary>
    /// Interaction logic for Chart2DSettingsWindow.xaml
    /// </summary>
    public partial class Chart2DSettingsWindow : PerMonitorDPIWindow
    {
        #region Constructor
        public Chart2DSettingsWindow()
        {
            try
            {
                InitializeComponent();
                ButtonsHider.CreateHider(this);
                InitHelper();
                this.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(System.Drawing.SystemColors.ButtonFace.A, System.Drawing.SystemColors.ButtonFace.R, System.Drawing.SystemColors.ButtonFace.G, System.Drawing.SystemColors.ButtonFace.B));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void InitHelper()
        {
            SizeChangedLegacy += Chart2DSettingsWindow_SizeChangedLegacy;
            // Sets a flag so the size change that follows a DPI change skips the bottom-edge
            // correction.
            DPIChanged += (e, a) => IsDpiChanged = true;//reset window size init due dpi has changed and then comes a size changed event
            Loaded += Chart2DSettingsWindow_Loaded;
        }
        #endregion
        #region Events
        private bool IsSizeInit;
        private bool IsDpiChanged;
        private void Chart2DSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Calls the size handler directly so placement happens even if no size change comes
            // first. IsSizeInit makes the first branch run only once.
            Chart2DSettingsWindow_SizeChangedLegacy(null, null);
        }
        private void Chart2DSettingsWindow_SizeChangedLegacy(object sender, System.EventArgs e)
        {
            if (!IsSizeInit)
            {
                IsSizeInit = true;
                IsDpiChanged = false;
                var screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                // The base width of 700 is divided by the DPI scale factor; a factor of 1.25 gives
                // 560. It is then capped at the primary working-area width.
                var width = 700 / ScaleFactorBy96DPI;
                if (width > screen.Width) width = screen.Width;
                var minWidth = width;
                // The computed width is passed by ref as the starting value, and a stored
                // CH2DSW_Width entry replaces it.
                BrineLia.RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH2DSW_Width", ref minWidth);//override                

                var height = 550 / ScaleFactorBy96DPI;
                if (height > screen.Height) height = screen.Height;
                var minHeight = height;
                BrineLia.RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH2DSW_Height", ref minHeight);//override

                // Centres vertically. For a working area at Y 0 with height 1040 and a window
                // height of 550, top is 0 + 520 - 275 = 245.
                var top = screen.Y + (screen.Height / 2.0 - minHeight / 2.0);
                BrineLia.RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH2DSW_Top", ref top);

                var left = screen.X + (screen.Width / 2.0 - minWidth / 2.0);
                BrineLia.RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH2DSW_Left", ref left);

                //checking if selected screens include the possible top and left whether they were not overriden
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)left, (int)top)))
                {
                    top = screen.Y + (screen.Height / 2.0 - minHeight / 2.0);
                    left = screen.X + (screen.Width / 2.0 - minWidth / 2.0);
                }

                var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // Applies position and size in one native call. ASYNCWINDOWPOS posts the request
                // instead of waiting for it.
                SetWindowPos(handle, IntPtr.Zero, (int)left, (int)top, (int)minWidth, (int)minHeight, SetWindowPosFlags.ASYNCWINDOWPOS);

                var wstate = WindowState.Normal.ToString();
                // Restores the window state only when a stored string is found, parsing it by enum
                // name. Otherwise the state falls back to Normal.
                if (BrineLia.RegHelpers.ReadRegistryString(Settings.Default.RegMain, "CH2DSW_WindowState", ref wstate))
                    WindowState = (WindowState)Enum.Parse(typeof(WindowState), wstate);
                else
                    WindowState = WindowState.Normal;
            }
            else
            {
                if (!IsDpiChanged)
                {
                    //overriding vertical reposition due on reduce titlebar height after WndProc WM_DPICHANGED
                    //reposition only works in this class, using a normal window base with dpi handling ends in a non expected position
                    var screen = System.Windows.Forms.Screen.AllScreens.SingleOrDefault(s => s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));
                    if (screen != null)
                    {
                        if (WindowPosLegacy.Top + WindowPosLegacy.Height > screen.WorkingArea.Y + screen.WorkingArea.Height)
                        {
                            // Moves the window up so its bottom meets the working area's bottom.
                            // For Y 0, height 1040, window height 600 and top 500, the bottom is
                            // 1100, so the new top is 440.
                            var new_top = screen.WorkingArea.Y + screen.WorkingArea.Height - WindowPosLegacy.Height;
                            var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                            SetWindowPos(handle, IntPtr.Zero, WindowPosLegacy.Left, new_top, WindowPosLegacy.Width, WindowPosLegacy.Height, SetWindowPosFlags.ASYNCWINDOWPOS);
                        }
                    }
                }
                else
                {
                    // Uses up the one size event that follows a DPI change, so later size events
                    // are corrected again.
                    IsDpiChanged = false;
                }
            }
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as Chart2DViewModel;
            if (vm == null) return;
            // IsChecked is a nullable bool, so the selector is saved only when the box is ticked.
            // Setting DialogResult to true then closes a window shown with ShowDialog. Without a
            // Chart2DViewModel, nothing happens.
            if (makeDefaultChk.IsChecked != null && makeDefaultChk.IsChecked == true) vm.FuncSelector.SaveToRegistry();
            DialogResult = true;
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Sets IsVisible on every listed series, and Refresh makes the list show the new
            // values.
            foreach (SeriaAttr sa in lstColumns.Items) sa.IsVisible = true;
            lstColumns.Items.Refresh();
        }

        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (SeriaAttr sa in lstColumns.Items) sa.IsVisible = false;
            lstColumns.Items.Refresh();
        }

        #region Window

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The five values are saved as strings before the base closing logic runs. A maximized
            // window therefore reopens maximized, with the sizes it had when it closed.
            BrineLia.RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH2DSW_Height", WindowPosLegacy.Height.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH2DSW_Width", WindowPosLegacy.Width.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH2DSW_Top", WindowPosLegacy.Top.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH2DSW_Left", WindowPosLegacy.Left.ToString());
            BrineLia.RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH2DSW_WindowState", WindowState.ToString());
            base.OnClosing(e);
        }
        #endregion
    }
}
