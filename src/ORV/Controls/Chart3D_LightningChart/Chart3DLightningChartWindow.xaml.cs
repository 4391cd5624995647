/*
 * Hosts the 3D chart control in a window whose geometry persists in the registry. The constructor
 * binds the view model, hands its Chart3DLightningChartContext to the chart control and loads the
 * settings file if one is set. The first Loaded or size event places the window once from default
 * and saved values. Later size events only pull the window up to keep its bottom on screen,
 * skipping the one that follows a DPI change. Closing writes the geometry back and disposes the
 * chart control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BrineLia;
using BrineLia.SyraRia;

namespace ORV.Controls.Chart3D_LightningChart
{
    /// <summary>
    /// Interaction logic for Chart3DLightningChartWindow.xaml
    /// </summary>
    public partial class Chart3DLightningChartWindow : PerMonitorDPIWindow
	{
		#region *** Инициализация ***

		/// <summary>
		/// Set by the first sizing pass so that placement from registry values runs once, whichever
		/// of Loaded or the size event comes first.
		/// </summary>
		bool IsSizeInit;
		/// <summary>
		/// Set by a DPI change so that the next size event skips the bottom check and clears the
		/// flag.
		/// </summary>
		bool IsDpiChanged;
		public Chart3DLightningChartWindow(ORVViewModel model)
        {
			InitializeComponent();

			DataContext = model;

			InitHelper();


            Chart3DLightningChartVM p_Chart3D = model.Chart3DLightningChartContext;

            ucChart3d.DataContext = p_Chart3D;

            // Settings are loaded after the chart control has received its DataContext.
            if (!string.IsNullOrEmpty(model.SettingsFile))
                p_Chart3D.LoadState(model.SettingsFile);
        }

		/// <summary>Инициализации класса-хелпера, для более удобного обращения к некоторым функциям</summary>
		private void InitHelper()
		{
			SizeChangedLegacy += Chart3DLightningChartWindow_SizeChangedLegacy;
			DPIChanged += (e, a) => IsDpiChanged = true;

			Loaded += Chart3DLightningChartWindow_Loaded;
		}
		private void Chart3DLightningChartWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Chart3DLightningChartWindow_SizeChangedLegacy(null, null);
		}
		private void Chart3DLightningChartWindow_SizeChangedLegacy(object sender, EventArgs e)
		{
			if (!IsSizeInit)
			{
				IsSizeInit = true;
				IsDpiChanged = false;

				// Подгоняем размер окна, согласно разрешению экрана и "отмасштабированности"
				var workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
				// The default size is 1000 by 800 divided by ScaleFactorBy96DPI and capped at the
				// primary working area; with a factor of 1.25 that gives 800 by 640.
				double widthWindow = 1000 / ScaleFactorBy96DPI;
				if (widthWindow > workingArea.Width)
					widthWindow = workingArea.Width;

				double heightWindow = 800 / ScaleFactorBy96DPI;
				if (heightWindow > workingArea.Height)
					heightWindow = workingArea.Height;

				double realWidthWindow = widthWindow;
				RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "CH3D_Width", ref realWidthWindow);

				double realHeightWindow = heightWindow;
				RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "CH3D_Height", ref realHeightWindow);

				// Centering uses the possibly saved size; with a working area that starts at Y 0
				// and is 1040 high, a window 640 high gets a default top of 200.
				double realTop = workingArea.Y + (workingArea.Height / 2 - realHeightWindow / 2);
				double realTop1 = realTop;
				RegHelpers.ReadRegistryDouble(ORV.Properties.Settings.Default.RegMain, "CH3D_Top", ref realTop1);

				double realLeft = workingArea.X + (workingArea.Width / 2 - realWidthWindow / 2);
				double realLeft1 = realLeft;
				RegHelpers.ReadRegistryDouble(ORV.Properties.Settings.Default.RegMain, "CH3D_Left", ref realLeft1);

				// If no screen contains the saved top-left corner, the centered position on the
				// primary screen is used instead, while the saved size is kept.
				if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)realLeft1, (int)realTop1)))
				{
					realTop1 = realTop;
					realLeft1 = realLeft;
				}

				var hwndWindow = new System.Windows.Interop.WindowInteropHelper(this).Handle;
				SetWindowPos(hwndWindow, IntPtr.Zero, (int)realLeft1, (int)realTop1, (int)realWidthWindow, (int)realHeightWindow, SetWindowPosFlags.ASYNCWINDOWPOS);

				string windowState = WindowState.Normal.ToString();
				// The saved state must be a WindowState name, as OnClosing writes it, or
				// Enum.Parse throws.
				if (RegHelpers.ReadRegistryString(Properties.Settings.Default.RegMain, "CH3D_WindowState", ref windowState))
					WindowState = (WindowState)Enum.Parse(typeof(WindowState), windowState);
				else
					WindowState = WindowState.Normal;
			}
			else
			{
				if (!IsDpiChanged)
				{
					var screenOfMap = System.Windows.Forms.Screen.AllScreens.SingleOrDefault(s => s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));
					if (screenOfMap != null)
					{
						// Only vertical overflow is corrected: with a working area 1040 high from
						// Y 0, a window at top 600 that is 640 high ends at 1240, so it moves to
						// top 400.
						if (WindowPosLegacy.Top + WindowPosLegacy.Height > screenOfMap.WorkingArea.Y + screenOfMap.WorkingArea.Height)
						{
							var realMapTop = screenOfMap.WorkingArea.Y + screenOfMap.WorkingArea.Height - WindowPosLegacy.Height;
							var hwndWindow = new System.Windows.Interop.WindowInteropHelper(this).Handle;
							SetWindowPos(hwndWindow, IntPtr.Zero, WindowPosLegacy.Left, realMapTop, WindowPosLegacy.Width, WindowPosLegacy.Height, SetWindowPosFlags.ASYNCWINDOWPOS);
						}
					}
				}
				else IsDpiChanged = false;
			}
		}

		#endregion

		#region *** События стандартные ***

		/// <summary>Обработка нажатий клавишь при работе с окном</summary>
		/// <param name="sender">Окно</param>
		/// <param name="e">Событие</param>
		public void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape) // Нажатие Esc закрывает окно
				Close();
		}

		private void ToolBar_Loaded(object sender, RoutedEventArgs e)
		{
			Utils._overflow_check(sender);
		}
		private void ToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Utils._overflow_check(sender);
		}

		/// <summary>Закрытие окна</summary>
		/// <param name="e">Событие</param>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// These are the keys read on first sizing; they are written before the chart control
			// is disposed.
			RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "CH3D_Height", WindowPosLegacy.Height.ToString());
			RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "CH3D_Width", WindowPosLegacy.Width.ToString());
			RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "CH3D_Top", WindowPosLegacy.Top.ToString());
			RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "CH3D_Left", WindowPosLegacy.Left.ToString());
			RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "CH3D_WindowState", WindowState.ToString());

			ucChart3d.Dispose();

			base.OnClosing(e);
		}

		#endregion
	}
}
