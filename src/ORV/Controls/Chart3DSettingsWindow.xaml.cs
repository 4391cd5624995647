/*
 * Code-behind for a settings dialog bound to a Chart3DViewModel. OK closes it with DialogResult
 * true, Add asks the view model to add a file, and a list selection refreshes that list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ORV.Controls
{
	public partial class Chart3DSettingsWindow
	{
		public Chart3DSettingsWindow()
		{
			InitializeComponent();
			BrineLia.BrabevelWPF.ButtonsHider.CreateHider(this);
			// Converts the System.Drawing ButtonFace system colour, channel by channel, into a WPF
			// brush.
			Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(System.Drawing.SystemColors.ButtonFace.A, System.Drawing.SystemColors.ButtonFace.R, System.Drawing.SystemColors.ButtonFace.G, System.Drawing.SystemColors.ButtonFace.B));
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as Chart3DViewModel;
			// Without a view model as DataContext the dialog stays open.
			if (vm == null) return;

			DialogResult = true;
		}

		private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var list = sender as ListBox;
			if (list != null)
			{
				list.Items.Refresh();
			}
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as Chart3DViewModel;
			if (vm == null) return;

			vm.AddORSFile();
		}
	}
}
