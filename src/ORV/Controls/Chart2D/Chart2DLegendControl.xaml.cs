/*
 * Code-behind for a WPF user control. The constructor loads the paired markup through
 * InitializeComponent, which must run before any element declared in that markup is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using BrineLia;

namespace ORV.Controls.Chart2D
{
    /// <summary>
    /// Interaction logic for Chart2DLegendControl.xaml
    /// </summary>
    public partial class Chart2DLegendControl : UserControl
    {
        public Chart2DLegendControl()
        {
            InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var vm = DataContext as Chart2DViewModel;
            var series = ((FrameworkElement)sender).DataContext as OxyPlot.Series.Series;
            if (vm == null || series == null) return;
            vm.SelectedYAxisFunc = vm.Model.Series.IndexOf(series);
            e.Handled = true;
        }
    }
}
