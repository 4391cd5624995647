/*
 * Restores the settings dialog's size, position and window state from registry values the first
 * time it is loaded or resized, and writes them back when it closes. After that, a size change
 * only moves the window up when its bottom runs past the working area of the screen it sits on.
 * The one size change that follows a DPI change is skipped. The OK button sets DialogResult to
 * true, and Add asks the Chart3DLightningChartVM in DataContext to add a file.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using ORV.Properties;
using BrineLia;
using BrineLia.SyraRia;
using BrineLia.BrabevelWPF;
using Screen = System.Windows.Forms.Screen;

namespace ORV.Controls.Chart3D_LightningChart
{
    /// <summary>
    /// Chart3DLightningChartSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class Chart3DLightningChartSettingsWindow : PerMonitorDPIWindow
    {
        public Chart3DLightningChartSettingsWindow()
        {
            InitializeComponent();
            ButtonsHider.CreateHider(this);

            InitHelper();
            Background =
                new SolidColorBrush(Color.FromArgb(System.Drawing.SystemColors.ButtonFace.A,
                    System.Drawing.SystemColors.ButtonFace.R, System.Drawing.SystemColors.ButtonFace.G, System.Drawing.SystemColors.ButtonFace.B));
        }

        /// <summary>
        /// IsSizeInit makes the registry restore run once. IsDpiChanged skips the clamping on the
        /// next size change after a DPI change and is then cleared.
        /// </summary>
        private bool IsSizeInit = false;
        private bool IsDpiChanged = false;

        private void InitHelper()
        {
            SizeChangedLegacy += Chart3DLightningChartSettingsWindow_SizeChangedLegacy;
            DPIChanged += (e, a) => { IsDpiChanged = true; };
            Loaded += Chart3DLightningChartSettingsWindow_Loaded;
        }

        private void Chart3DLightningChartSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Calls the size handler directly so the restore also runs on load when no size change
            // has been raised yet. The sender and args are unused.
            Chart3DLightningChartSettingsWindow_SizeChangedLegacy(null, null);
        }

        private void Chart3DLightningChartSettingsWindow_SizeChangedLegacy(object sender, System.EventArgs e)
        {
            if (IsSizeInit == false)
            {
                IsSizeInit = true;
                IsDpiChanged = false;
                var wa = Screen.PrimaryScreen.WorkingArea;

                // The default size is 650 by 350 divided by ScaleFactorBy96DPI, capped at the
                // primary working area. A saved value read next replaces the default without that
                // cap.
                var width = (650 / ScaleFactorBy96DPI);
                if (width > wa.Width)
                    width = wa.Width;

                var w = width;
                RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH3DSW_Width", ref w);

                var height = (350 / ScaleFactorBy96DPI);
                if (height > wa.Height)
                    height = wa.Height;
                double h = height;
                RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH3DSW_Height", ref h);

                // The default position centres the window using the saved size, if there is one.
                // For example, a working area at 0,0 of 1920x1040 with h 350 gives top 520 - 175 =
                // 345.
                double def_top = wa.Y + wa.Height / 2.0 - h / 2;
                var top = def_top;
                RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH3DSW_Top", ref top);

                double def_left = wa.X + wa.Width / 2.0 - w / 2;
                var left = def_left;
                RegHelpers.ReadRegistryDouble(Settings.Default.RegMain, "CH3DSW_Left", ref left);

                // If the saved top-left corner lies in no screen's working area, both coordinates
                // go back to the centred default.
                if (Screen.AllScreens.Any(s => s.WorkingArea.Contains((int) left, (int) top)) == false)
                {
                    left = def_left;
                    top = def_top;
                }

                var ptr = new WindowInteropHelper(this).Handle;

                SetWindowPos(ptr, IntPtr.Zero,
                    (int) left, (int) top, (int) w, (int) h, SetWindowPosFlags.ASYNCWINDOWPOS);

                //windowState
                var state = WindowState.Normal.ToString();
                // A saved state name is parsed back into WindowState; without one the window is
                // Normal.
                if (RegHelpers.ReadRegistryString(Settings.Default.RegMain, "CH3DSW_WindowState", ref state))
                    WindowState = (WindowState) Enum.Parse(typeof(WindowState), state);
                else
                    WindowState = WindowState.Normal;
            }
            else if (IsDpiChanged == false)
            {
                var screen = Screen.AllScreens.SingleOrDefault(s =>
                    s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));
                if (screen != null)
                {
                    //その中に収まっていない
                    if ((WindowPosLegacy.Top + WindowPosLegacy.Height) > (screen.WorkingArea.Y + screen.WorkingArea.Height))
                    {
                        var desiredTop = screen.WorkingArea.Y + screen.WorkingArea.Height - WindowPosLegacy.Height;
                        var ptr = new WindowInteropHelper(this).Handle;

                        SetWindowPos(ptr, IntPtr.Zero,
                            WindowPosLegacy.Left, desiredTop, WindowPosLegacy.Width, WindowPosLegacy.Height,
                            SetWindowPosFlags.ASYNCWINDOWPOS);
                    }
                }
            }
            else
            {
                IsDpiChanged = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are refreshed only when the sender is a ListBox; any other sender changes
            // nothing.
            if (sender is ListBox lb)
                lb.Items.Refresh();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is Chart3DLightningChartVM vm)
            {
                vm.AddORSFile();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // These are stored as strings and read back as doubles by the size handler the next
            // time the dialog opens.
            RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH3DSW_Height",
                WindowPosLegacy.Height.ToString());
            RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH3DSW_Width",
                WindowPosLegacy.Width.ToString());

            RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH3DSW_Top",
                WindowPosLegacy.Top.ToString());
            RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH3DSW_Left",
                WindowPosLegacy.Left.ToString());

            RegHelpers.SaveRegistryString(Settings.Default.RegMain, "CH3DSW_WindowState", WindowState.ToString());
            base.OnClosing(e);
        }
    }
}
