/*
 * Modal dialog window that shows a message, a chosen set of buttons and checkboxes, and optional
 * custom content, then returns one result that encodes both the pressed button and the checkbox
 * state. The static Show overloads build the window through the private constructor, attach an
 * owner as either a WPF Window or a native handle, and block in ShowDialog. Button handlers and
 * the keyboard handler set Result and call Close. OnClosing supplies a fallback Result when the
 * window closes without a choice. The window is its own DataContext, so the XAML reads Caption,
 * MessageBoxText and CustomView, and binds the checkboxes two-way to AllType, All and DoNotAsk.
 */
using BrineLia.BrabevelWPF;
using System;
using System.Windows;
using System.Windows.Input;
using VisualLibrary;

namespace WPFControls
{
	/// <summary>
	/// Interaction logic for CustomMessageBox.xaml
	/// </summary>
	public partial class CustomMessageBox : Window
	{
		/// <summary>
		/// Checkbox states, written by the two-way bindings and by the constructor when the default
		/// result is a compound value.
		/// </summary>
		private bool _allType;
		private bool _all;
		private bool _doNotAsk;

		private CustomMessageBoxCustomViewPosition _customViewPosition;

		/// <summary>
		/// Stays unset until a button handler assigns it; OnClosing treats
		/// CustomMessageBoxResult.None as "no choice made".
		/// </summary>
		private CustomMessageBoxResult _result;
		/// <summary>
		/// Read only by SysIcoCode.
		/// </summary>
		private CustomMessageBoxImage _icon;
		public string MessageBoxText { get; set; }
		public string Caption { get; set; }
		public bool AllType { get { return _allType; } set { _allType = value; } }
		/// <summary>
		/// Turning All on unchecks and disables the type checkbox, and through its two-way binding
		/// that also sets AllType to false, so the two cannot both be picked in the UI; turning it
		/// off re-enables the checkbox. The setter touches ChkAllType, so it must only run after
		/// InitializeComponent.
		/// </summary>
		public bool All { get { return _all; } set { _all = value; if (value) { ChkAllType.IsChecked = false; ChkAllType.IsEnabled = false; } else ChkAllType.IsEnabled = true; } }
		public bool DoNotAsk { get { return _doNotAsk; } set { _doNotAsk = value; } }
		public FrameworkElement CustomView { get; set; }
		public CustomMessageBoxCustomViewPosition CustomViewPosition { get { return _customViewPosition; } set { _customViewPosition = value; } }
		public CustomMessageBoxResult Result { get { return _result; } set { _result = value; } }
		/// <summary>
		/// Maps the icon choice to a SystemIconType: Error becomes STOP, and None or any unlisted
		/// value becomes APPLICATION.
		/// </summary>
		public SystemIconType SysIcoCode
		{
			get
			{
				switch (_icon)
				{
					case CustomMessageBoxImage.Information:
						return SystemIconType.INFORMATION;
					case CustomMessageBoxImage.Warning:
						return SystemIconType.WARNING;
					case CustomMessageBoxImage.Error:
						return SystemIconType.STOP;
					case CustomMessageBoxImage.Question:
						return SystemIconType.QUESTION;
					case CustomMessageBoxImage.None:
					default:
						return SystemIconType.APPLICATION;
				}
			}
		}

		/// <summary>
		/// Private, so callers always go through Show, which also sets the owner and runs the modal
		/// loop.
		/// </summary>
		private CustomMessageBox(string messageBoxText,
			string caption,
			CustomMessageBoxButtons buttons,
			CustomMessageBoxImage icon,
			CustomMessageBoxResult defaultResult,			
			CustomMessageBoxCustomViewPosition customViewPosition = CustomMessageBoxCustomViewPosition.None,
			FrameworkElement customView = null,
			double maxScrollContentHeight = 500,
			double maxWindowWidth = 400)
		{
			InitializeComponent();
			// A NaN, infinite or negative limit means no limit; for example, maxWindowWidth = -1
			// gives PositiveInfinity. The scroll height below uses the same rule.
			MaxWidth = !double.IsNaN(maxWindowWidth) && !double.IsInfinity(maxWindowWidth) && maxWindowWidth >= 0 ? maxWindowWidth : double.PositiveInfinity;
			CtrlScrollContent.MaxHeight = !double.IsNaN(maxScrollContentHeight) && !double.IsInfinity(maxScrollContentHeight) && maxScrollContentHeight >= 0 ? maxScrollContentHeight : double.PositiveInfinity;

			ButtonsHider.CreateHider(this);

			CustomViewPosition = customViewPosition;
			CustomView = customView;
			MessageBoxText = messageBoxText;
			_icon = icon;
			Caption = caption;

			// Each buttons value switches on a fixed subset of controls, and compound values hit
			// several checks. For example, All shows Yes, No and both "for all" checkboxes, while
			// AllNoTypes shows the same set without the type checkbox.
			if (buttons == CustomMessageBoxButtons.OK || buttons == CustomMessageBoxButtons.OKCancel || buttons == CustomMessageBoxButtons.OKNotAsk || buttons == CustomMessageBoxButtons.OKCancelNotAsk)
				BtnOK.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.Yes || buttons == CustomMessageBoxButtons.YesNo || buttons == CustomMessageBoxButtons.YesNoCancel || buttons == CustomMessageBoxButtons.All || buttons == CustomMessageBoxButtons.AllNoTypes || buttons == CustomMessageBoxButtons.YesNoNotAsk)
				BtnYes.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.YesType || buttons == CustomMessageBoxButtons.All)
				ChkAllType.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.YesAll || buttons == CustomMessageBoxButtons.All || buttons == CustomMessageBoxButtons.AllNoTypes)
				ChkAll.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.NoAll || buttons == CustomMessageBoxButtons.All || buttons == CustomMessageBoxButtons.AllNoTypes)
				ChkAll.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.NoType || buttons == CustomMessageBoxButtons.All)
				ChkAllType.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.No || buttons == CustomMessageBoxButtons.YesNo || buttons == CustomMessageBoxButtons.YesNoCancel || buttons == CustomMessageBoxButtons.All || buttons == CustomMessageBoxButtons.AllNoTypes || buttons == CustomMessageBoxButtons.YesNoNotAsk)
				BtnNo.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.Cancel || buttons == CustomMessageBoxButtons.OKCancel || buttons == CustomMessageBoxButtons.YesNoCancel || buttons == CustomMessageBoxButtons.OKCancelNotAsk)
				BtnCancel.Visibility = Visibility.Visible;

			if (buttons == CustomMessageBoxButtons.YesNoNotAsk || buttons == CustomMessageBoxButtons.OKNotAsk || buttons == CustomMessageBoxButtons.OKCancelNotAsk)
				ChkNotAsk.Visibility = Visibility.Visible;

			// RetryAbort is the only value that shows Retry and Abort.
			if (buttons == CustomMessageBoxButtons.RetryAbort)
			{
				BtnRetry.Visibility = Visibility.Visible;
				BtnAbort.Visibility = Visibility.Visible;
			}

			// The default result makes its button IsDefault, so Enter activates it, and gives it
			// focus. Compound values also pre-check a box; for example, YesAll makes Yes the
			// default and sets All, which disables the type checkbox. Unlisted values leave no
			// default button.
			switch (defaultResult)
			{
				case CustomMessageBoxResult.OK:
					BtnOK.IsDefault = true;
					BtnOK.Focus();
					break;
				case CustomMessageBoxResult.OKNotAsk:
					BtnOK.IsDefault = true;
					BtnOK.Focus();
					DoNotAsk = true;
					break;
				case CustomMessageBoxResult.Yes:
					BtnYes.IsDefault = true;
					BtnYes.Focus();
					break;
				case CustomMessageBoxResult.YesAll:
					BtnYes.IsDefault = true;
					BtnYes.Focus();
					All = true;
					break;
				case CustomMessageBoxResult.YesNotAsk:
					BtnYes.IsDefault = true;
					BtnYes.Focus();
					DoNotAsk = true;
					break;
				case CustomMessageBoxResult.YesType:
					BtnYes.IsDefault = true;
					BtnYes.Focus();
					AllType = true;
					break;
				case CustomMessageBoxResult.NoType:
					BtnNo.IsDefault = true;
					BtnNo.Focus();
					AllType = true;
					break;
				case CustomMessageBoxResult.NoNotAsk:
					BtnNo.IsDefault = true;
					BtnNo.Focus();
					DoNotAsk = true;
					break;
				case CustomMessageBoxResult.NoAll:
					BtnNo.IsDefault = true;
					BtnNo.Focus();
					All = true;
					break;
				case CustomMessageBoxResult.No:
					BtnNo.IsDefault = true;
					BtnNo.Focus();
					break;
				case CustomMessageBoxResult.Cancel:
					BtnCancel.IsDefault = true;
					BtnCancel.Focus();
					break;
				case CustomMessageBoxResult.Retry:
					BtnRetry.IsDefault = true;
					BtnRetry.Focus();
					break;
				case CustomMessageBoxResult.Abort:
					BtnAbort.IsDefault = true;
					BtnAbort.Focus();
					break;
			}

			// Only the local parameter is reset here, so no presenter is made visible; the
			// CustomViewPosition property keeps the caller's value.
			if (CustomView == null)
			{
				customViewPosition = CustomMessageBoxCustomViewPosition.None;
			}

			// Shows one of four presenters that all bind to CustomView. The InScroll ones share
			// the scroll viewer with the text, while Top and Bottom sit outside it and do not
			// scroll.
			switch (customViewPosition)
			{
				case CustomMessageBoxCustomViewPosition.Top:
					CtrlViewTop.Visibility = Visibility.Visible;
					break;
				case CustomMessageBoxCustomViewPosition.TopInScroll:
					CtrlViewTopInScroll.Visibility = Visibility.Visible;
					break;
				case CustomMessageBoxCustomViewPosition.BottomInScroll:
					CtrlViewBottomInScroll.Visibility = Visibility.Visible;
					break;
				case CustomMessageBoxCustomViewPosition.Bottom:
					CtrlViewBottom.Visibility = Visibility.Visible;
					break;
			}

			// With blank text, the text block is hidden. The whole scroll viewer is hidden too,
			// unless the custom view lives inside it, so no empty scroll area takes space.
			if (string.IsNullOrWhiteSpace(MessageBoxText))
			{
				CtrlMessageText.Visibility = Visibility.Collapsed;

				if (customViewPosition != CustomMessageBoxCustomViewPosition.TopInScroll && customViewPosition != CustomMessageBoxCustomViewPosition.BottomInScroll)
				{
					CtrlScrollContent.Visibility = Visibility.Collapsed;
				}
			}
			// The XAML bindings resolve against this window's own properties.
			DataContext = this;
		}

		/// <summary>
		/// Passes a handle of 0, so only the Window owner, if any, is used.
		/// </summary>
		public static CustomMessageBoxResult Show(
			string messageBoxText,
			string caption,
			CustomMessageBoxButtons buttons,
			CustomMessageBoxImage icon,
			CustomMessageBoxResult defaultResult,
			Window owner = null,
			double maxScrollContentHeight = 500,
			double maxWindowWidth = 400,
			bool isTopmost = false)
		{
			return Show(
				messageBoxText,
				caption,
				buttons,
				icon,
				defaultResult,
				owner,
				0,
				CustomMessageBoxCustomViewPosition.None,
				null,
				maxScrollContentHeight,
				maxWindowWidth,
				isTopmost);
		}

		/// <summary>
		/// The handle is used only when it is greater than zero; 0 or a negative value leaves the
		/// dialog without an owner.
		/// </summary>
		public static CustomMessageBoxResult Show(
			string messageBoxText,
			string caption,
			CustomMessageBoxButtons buttons,
			CustomMessageBoxImage icon,
			CustomMessageBoxResult defaultResult,
			long ownerHwnd,
			double maxScrollContentHeight = 500,
			double maxWindowWidth = 400,
			bool isTopmost = false)
		{
			return Show(
				messageBoxText,
				caption,
				buttons,
				icon,
				defaultResult,
				null,
				ownerHwnd,
				CustomMessageBoxCustomViewPosition.None,
				null,
				maxScrollContentHeight,
				maxWindowWidth,
				isTopmost);
		}

		/// <summary>
		/// A Window owner takes precedence over the handle. Either one switches the startup
		/// location from CenterScreen to CenterOwner.
		/// </summary>
		public static CustomMessageBoxResult Show(
			string messageBoxText,
			string caption,
			CustomMessageBoxButtons buttons,
			CustomMessageBoxImage icon,
			CustomMessageBoxResult defaultResult,
			Window owner,
			long ownerHwnd,
			CustomMessageBoxCustomViewPosition customViewPosition,
			FrameworkElement customView,
			double maxScrollContentHeight = 500,
			double maxWindowWidth = 400,
			bool isTopmost = false)
		{
			var window = new CustomMessageBox(
				messageBoxText,
				caption,
				buttons,
				icon,
				defaultResult,
				customViewPosition,
				customView,
				maxScrollContentHeight,
				maxWindowWidth);

			if (owner != null)
			{
				window.Owner = owner;
				window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else if (ownerHwnd > 0)
			{
				// Sets the native owner before ShowDialog, so the dialog stays above a non-WPF
				// parent window.
				var helper = new System.Windows.Interop.WindowInteropHelper(window);
				helper.Owner = new IntPtr(ownerHwnd);
				window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			if (isTopmost)
				window.Topmost = true;

			// Blocks until Close; the bool that ShowDialog returns is ignored and Result carries
			// the outcome.
			window.ShowDialog();

			return window.Result;
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// A checked "do not ask" box turns OK into OKNotAsk.
			if (DoNotAsk)
				Result = CustomMessageBoxResult.OKNotAsk;
			else
				Result = CustomMessageBoxResult.OK;

			Close();
		}

		private void BtnYes_Click(object sender, RoutedEventArgs e)
		{
			// Precedence is AllType, then All, then DoNotAsk. If AllType and DoNotAsk are both
			// checked, the result is YesType and the "do not ask" choice is not reported.
			if (AllType)
				Result = CustomMessageBoxResult.YesType;
			else if (All)
				Result = CustomMessageBoxResult.YesAll;
			else if (DoNotAsk)
				Result = CustomMessageBoxResult.YesNotAsk;
			else
				Result = CustomMessageBoxResult.Yes;

			Close();
		}

		private void BtnNo_Click(object sender, RoutedEventArgs e)
		{
			// Same precedence as the Yes handler.
			if (AllType)
				Result = CustomMessageBoxResult.NoType;
			else if (All)
				Result = CustomMessageBoxResult.NoAll;
			else if (DoNotAsk)
				Result = CustomMessageBoxResult.NoNotAsk;
			else
				Result = CustomMessageBoxResult.No;

			Close();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			Result = CustomMessageBoxResult.Cancel;
			Close();
		}

		private void BtnRetry_Click(object sender, RoutedEventArgs e)
		{
			Result = CustomMessageBoxResult.Retry;
			Close();
		}

		private void BtnAbort_Click(object sender, RoutedEventArgs e)
		{
			Result = CustomMessageBoxResult.Abort;
			Close();
		}

		/// <summary>
		/// Escape, N or Alt+N close without setting Result, so OnClosing picks the fallback; for
		/// example, YesNoCancel gives Cancel. With Alt held, WPF reports Key.System and puts the
		/// real key in SystemKey, which is why the Alt checks read SystemKey. Y or Alt+Y fires the
		/// first visible button among OK, Yes and Retry; the handlers ignore their arguments, so
		/// passing nulls is fine.
		/// </summary>
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape || e.Key == Key.N || (e.KeyboardDevice.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.N))
			{
				e.Handled = true;
				Close();
			}

			if (e.Key == Key.Y || (e.KeyboardDevice.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Y))
			{
				if (BtnOK.Visibility == Visibility.Visible)
					BtnOK_Click(null, null);
				else if (BtnYes.Visibility == Visibility.Visible)
					BtnYes_Click(null, null);
				else if (BtnRetry.Visibility == Visibility.Visible)
					BtnRetry_Click(null, null);

				// Y is marked handled even when none of the three buttons is visible.
				e.Handled = true;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Only closes without a choice reach this branch (title bar, Escape, N), because
			// button handlers set a Result first. The most negative visible button wins: Cancel,
			// No, Abort, then OK, Yes, Retry. For example, OK alone gives OK. If no button is
			// visible, Result stays None.
			if (Result == CustomMessageBoxResult.None)
			{
				if (BtnCancel.Visibility == Visibility.Visible)
					Result = CustomMessageBoxResult.Cancel;
				else if (BtnNo.Visibility == Visibility.Visible)
					Result = CustomMessageBoxResult.No;
				else if (BtnAbort.Visibility == Visibility.Visible)
					Result = CustomMessageBoxResult.Abort;
				else if (BtnOK.Visibility == Visibility.Visible)
					Result = CustomMessageBoxResult.OK;
				else if (BtnYes.Visibility == Visibility.Visible)
					Result = CustomMessageBoxResult.Yes;
				else if (BtnRetry.Visibility == Visibility.Visible)
					Result = CustomMessageBoxResult.Retry;
			}

			base.OnClosing(e);
		}
	}
}
