// The 2D chart's functions (one SeriaAttr each) and view settings; the defaults go through FuncSelectorState to the registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using BrineLia;
using ORV.OResultData;
using OxyPlot;

namespace ORV.Controls
{
    /// <summary>
    /// Keeps one SeriaAttr per function of the current result set, in FuncNames order. Visibility
    /// and colour changes of those attributes are passed on as events that carry the function's
    /// index.
    /// </summary>
    public class FuncSelector : Notify, IEnumerable<SeriaAttr>
    {
        /// <summary>
        /// Carries the SeriaAttr.Index of the function whose attribute changed.
        /// </summary>
        public class IndexEventArg : EventArgs
        {
            public int Index { get; set; }
        }

        /// <summary>
        /// Rebuilt on each ORData assignment, so position i matches FuncNames[i] and the
        /// attribute's Index.
        /// </summary>
        private readonly List<SeriaAttr> _funcs = new List<SeriaAttr>();
        private RegView2D _regViewType;
        private bool _isSmooth;
        /// <summary>
        /// The legend starts visible; LoadFromRegistry can override this.
        /// </summary>
        private bool _isLegendVisible = true;
        private OxyColor _gradientColorFrom = OxyColors.Blue;
        private OxyColor _gradientColorTo = OxyColors.Red;

        public event EventHandler LegendVisibleChange;
        public event EventHandler RegViewChange;
        public event EventHandler GradientColorChange;
        public event EventHandler SmoothChange;
        public event EventHandler<IndexEventArg> VisibleChange;
        public event EventHandler<IndexEventArg> ColorChange;

        public SeriaAttr this[int index] { get { return _funcs[index]; } }
        public int Count { get { return _funcs.Count; } }

        public IORData ORData
        {
            set
            {
                // Assigning ORData replaces every function. Each new attribute starts visible and
                // is subscribed before the saved defaults are applied.
                _funcs.Clear();
                for (int i = 0; i < value.FuncNames.Length; i++)
                {
                    var attr = new SeriaAttr(i, value.FuncNames[i]) { IsVisible = true };
                    attr.PropertyChanged += AttrOnPropertyChanged;
                    _funcs.Add(attr);
                }
                // Must run after the loop, because UpdateFromDefault only touches attributes
                // already in _funcs. Names with no saved entry stay visible.
                LoadFromRegistry();
            }
        }

        public RegView2D RegViewType
        {
            get { return _regViewType; }
            set
            {
                // An equal value returns early, so no PropertyChanged or RegViewChange fires.
                if (value == _regViewType) return;
                _regViewType = value;
                // Both flags are derived from RegViewType, so both are notified on every switch.
                OnPropertyChanged(() => IsViewPopulateInputs);
                OnPropertyChanged(() => IsViewStrategyFunctions);
                Raise(RegViewChange);
            }
        }

        /// <summary>
        /// One of a radio-style pair. Setting it to false does nothing, because the partner flag's
        /// true setter makes the switch.
        /// </summary>
        public bool IsViewPopulateInputs
        {
            get { return RegViewType == RegView2D.SingleFunction; }
            set { if (value) RegViewType = RegView2D.SingleFunction; }
        }

        public bool IsViewStrategyFunctions
        {
            get { return RegViewType == RegView2D.MultipleFunctions; }
            set { if (value) RegViewType = RegView2D.MultipleFunctions; }
        }

        public bool IsSmooth
        {
            get { return _isSmooth; }
            set { if (value != _isSmooth) { _isSmooth = value; OnPropertyChanged(() => IsSmooth); Raise(SmoothChange); } }
        }

        public bool IsLegendVisible
        {
            get { return _isLegendVisible; }
            set { if (value != _isLegendVisible) { _isLegendVisible = value; OnPropertyChanged(() => IsLegendVisible); Raise(LegendVisibleChange); } }
        }

        public OxyColor GradientColorFrom
        {
            get { return _gradientColorFrom; }
            // Both gradient ends raise the same GradientColorChange and no PropertyChanged.
            set { if (value != _gradientColorFrom) { _gradientColorFrom = value; Raise(GradientColorChange); } }
        }

        public OxyColor GradientColorTo
        {
            get { return _gradientColorTo; }
            set { if (value != _gradientColorTo) { _gradientColorTo = value; Raise(GradientColorChange); } }
        }

        /// <summary>The function drawn in the single-function view.</summary>
        public int SelectedSingleFunc { get; set; }

        /// <summary>The most series the single-function view draws at once.</summary>
        public int SingleFuncMaxCountView { get { return 5000; } }

        /// <summary>
        /// Returns -1 when no function is visible or there are no functions (List.FindIndex).
        /// </summary>
        public int FirstVisibleFuncIndex { get { return _funcs.FindIndex(f => f.IsVisible); } }

        /// <summary>
        /// A snapshot keyed by function name: if two functions share a name, the later one
        /// overwrites the earlier.
        /// </summary>
        public FuncSelectorState State
        {
            get
            {
                var state = new FuncSelectorState { IsLegendVisible = IsLegendVisible };
                foreach (var f in _funcs) state.FuncStates[f.Name] = new SeraiaAttrState(f);
                return state;
            }
        }

        /// <summary>
        /// Functions are matched by name. Saved entries without a matching function are ignored,
        /// and functions without an entry keep their current attributes.
        /// </summary>
        public void UpdateFromDefault(FuncSelectorState state)
        {
            IsLegendVisible = state.IsLegendVisible;
            SeraiaAttrState funcState;
            foreach (var f in _funcs)
                if (state.FuncStates.TryGetValue(f.Name, out funcState)) f.Update(funcState);
        }

        /// <summary>
        /// Round trip with SaveToRegistry through the same FuncSelectorState.RegistryPath.
        /// </summary>
        public void LoadFromRegistry()
        {
            UpdateFromDefault(FuncSelectorState.LoadFromRegistry(FuncSelectorState.RegistryPath));
        }

        public void SaveToRegistry()
        {
            State.SaveToRegistry(FuncSelectorState.RegistryPath);
        }

        // The series of the single-function view are not the functions: a function's change shows when the view returns.
        private void AttrOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "IsVisible" and "Color" are passed on; any other property name yields a null
            // handler and nothing is raised.
            var handler = e.PropertyName == "IsVisible" ? VisibleChange : e.PropertyName == "Color" ? ColorChange : null;
            if (handler != null && RegViewType == RegView2D.MultipleFunctions)
                handler(this, new IndexEventArg { Index = ((SeriaAttr)sender).Index });
        }

        /// <summary>
        /// A null handler means there are no subscribers.
        /// </summary>
        private void Raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public IEnumerator<SeriaAttr> GetEnumerator() { return _funcs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
