/*
 * Hosts an OxyPlot plot view for the Chart2DViewModel found in DataContext and shows a one-off
 * information box when the selected data contains hollow values. When DataContext changes, it
 * detaches its handlers from the old view model and its OrvVM, attaches them to the new ones, and
 * binds the plot model. View model notifications either rebind the plot or start the hollow-data
 * check. The first time the 2D tab becomes visible, the check runs after a short delay. The check
 * waits on a background thread until the window is loaded, then uses the captured syncContext to
 * show the box on the UI thread.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ORV.Controls.Chart2D;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows.Threading;
using System.Threading;
using OxyPlot.Wpf;
using OxyPlotExtensions;
using OxyPlotExtensions.Model;
using OxyPlotExtensions.Controller;
using ORV.Properties;
using WPFControls;

namespace ORV.Controls
{
    /// <summary>
    /// Chart2DControl.xaml에 대한 상호 작용 논리
    /// </summary>	
    public partial class Chart2DControl : UserControl
    {
        /// <summary>
        /// Captured in the constructor on the UI thread, so background threads can use it to read
        /// window state and show the message box.
        /// </summary>
        protected SynchronizationContext syncContext { get; set; }
        private Chart2DViewModel Chart2DVM
        {
            // This is null when DataContext is not a Chart2DViewModel, which is why each caller
            // checks for null first.
            get { return DataContext as Chart2DViewModel; }
        }

        /// <summary>
        /// Set to false after the tab-shown path fires or after the message is shown, so the
        /// tab-shown path starts the check at most once.
        /// </summary>
        public bool _isFirstView = true;

        public Chart2DControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += OnDataContextChanged;
            this.plotView.CommandBindings.Clear();

            // UI스레드(Dispatcher) 에서 실행도록 하기
            if (SynchronizationContext.Current == null || !((SynchronizationContext.Current) is
                    DispatcherSynchronizationContext))
            {
                // A dispatcher context is installed when none is current or the current one is
                // another kind, so that syncContext targets this thread's dispatcher.
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherSynchronizationContext());
            }
            this.syncContext = SynchronizationContext.Current;

        }




        public void CheckShowMessageHollowData()
        {
            // The message is considered only when the result is not GA, settings are hidden, the
            // user has not opted out, and the chart mode is active or the 2D tab is shown.
            if (Chart2DVM != null)
            {
                if (Chart2DVM.ORData.DataTypeComplete != OResultData.ResultCompleteType.GA
                    && !Chart2DVM.IsShowSettings && !Chart2DVM.IsDisabledMessage2DHollowData)
                {
                    if (Chart2DVM.OrvVM.Mode == MainWindowMode.Chart2D || Chart2DVM.OrvVM.Is2DTabShown)
                    {
                        var wnd = Window.GetWindow(this);
                        if (wnd != null)
                        {
                            // This local copy is read by the polling loop below. The loop stops
                            // only when it becomes true.
                            bool IsLoaded = wnd.IsLoaded;
                            new Thread(() =>
                            {
                                while (!IsLoaded)
                                {
                                    Thread.Sleep(200);
                                    // Every 200 ms the window's loaded state is read on the UI
                                    // thread with a blocking Send, because the window is a
                                    // dispatcher object.
                                    syncContext.Send(_ =>
                                    {
                                        IsLoaded = wnd.IsLoaded;
                                    }, null);
                                }
                                syncContext.Post(_ =>
                                {
                                    // Hollow data is evaluated when the posted callback runs, not
                                    // when the check started.
                                    if (Chart2DVM.IsSelectedDataContainsHollow)
                                    {
                                        _isFirstView = false;
                                        CustomMessageBoxResult result = WPFControls.CustomMessageBox.Show(string.Format(ORV.Properties.Resources.MessageGraphHollow, "2D"), Chart2DVM.OrvVM.Title,
                                                                             CustomMessageBoxButtons.OKNotAsk,
                                                                            CustomMessageBoxImage.Information,
                                                                            CustomMessageBoxResult.OK,
                                                                            wnd, 500, 400, false);
                                        if (result == CustomMessageBoxResult.OKNotAsk)
                                        {
                                            // Later calls then stop at the opt-out test above.
                                            Chart2DVM.IsDisabledMessage2DHollowData = true;
                                        }
                                    }
                                }, null);
                            }).Start();
                        }
                    }
                }
            }

        }

        private void ResetCharts_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (Chart2DVM != null)
            {
                ORVChart2DViewController controller = Chart2DVM.Controller;
                // Nothing is reset when there is no view model or no controller.
                if (controller != null)
                    controller.Reset(this.plotView);
            }
        }


        #region PropertyChanged
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Chart2DViewModel oldItem = e.OldValue as Chart2DViewModel;
            if ( oldItem != null)
            {
                // Handlers are detached from the replaced view model so that it stops driving this
                // control.
                oldItem.OrvVM.PropertyChanged -= ORVViewModel_PropertyChanged;
                oldItem.PropertyChanged -= ModelOnPropertyChanged;
            }
            Chart2DViewModel newItem = e.NewValue as Chart2DViewModel;
            if (newItem != null)
            {
                newItem.PropertyChanged += ModelOnPropertyChanged;
                newItem.OrvVM.PropertyChanged += ORVViewModel_PropertyChanged;
                this.plotView.Model = newItem.Model;
            }
        }
        void ORVViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ORVViewModel vm = sender as ORVViewModel;
            if (vm != null)
            {
                // This reacts only when Is2DTabShown changes to true while _isFirstView is still
                // set.
                if (_isFirstView && e.PropertyName == BrineLia.Notify.GetPropertyName(() => vm.Is2DTabShown)
                    && vm.Is2DTabShown)
                {
                    _isFirstView = false;
                    new Thread(() =>
                    {
                        Thread.Sleep(100);
                        syncContext.Post(_ =>
                        {
                            CheckShowMessageHollowData();
                        }, null);
                    }).Start();
                }
            }
        }
        void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Chart2DViewModel vm = sender as Chart2DViewModel;
            if (vm != null)
            {
                if (e.PropertyName == BrineLia.Notify.GetPropertyName(() => vm.Model))
                {
                    // Clearing the model first makes the plot view see a change even when vm.Model
                    // is the same instance.
                    this.plotView.Model = null;
                    this.plotView.Model = vm.Model;
                    this.plotView.InvalidatePlot(true);
                }

                // The view model can request the check by raising this property name.
                if ( e.PropertyName == "CheckShowMessageHollowData")
                {
                    CheckShowMessageHollowData();
                }
            }
        }


        #endregion
    }
}
