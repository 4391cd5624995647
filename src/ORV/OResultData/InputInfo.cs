/*
 * Collects the distinct values seen for one input dimension and offers them in a selector whose
 * first entries are axis choices (X when the axis count is above 0, Y when above 1). After those
 * come the formatted values. Add resets the detected type, so the next read of ComboValues,
 * MinVal, MaxVal or Step rescans the sorted values in Detect and rebuilds the combo list. A combo
 * index below the axis count raises axis or reset events; a higher index selects the value at
 * (combo index − axis count). A reference-count pass moves the selection to the nearest value that
 * is still referenced: StartUpdateComboValues, then AddRefIndex for each value, then
 * CheckReferences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ORV.Properties;
using BrineLia;

namespace ORV.OResultData
{
    public class InputInfo : Notify
    {
        public int MyIndex { get; private set; }

        private double _min = double.NaN;
        private double _max = double.NaN;
        private double _step = double.NaN;
        private double _minStep = double.NaN;
        /// <summary>
        /// Per-value reference counts, parallel to _dvals. They are allocated in internalInit, so
        /// the reference methods need Values, CurrentValue or IndexOf to have been read first.
        /// </summary>
        private int[] _references;

        private List<double> _dvals;
        /// <summary>
        /// A SortedSet keeps the values ascending and drops duplicates, so Add returns false for a
        /// repeated value.
        /// </summary>
        private readonly SortedSet<double> _values = new SortedSet<double>();
        /// <summary>
        /// Maps each exact value to its position in _dvals for IndexOf.
        /// </summary>
        private Dictionary<double, int> _val_indexes;

        private ResultCompleteType _type;

        private int _selected_index = -1;
        private int _selectedComboIndex = -1;

        private readonly ObservableCollection<string> _combo_values;
        public string Name { get; private set; }
        private readonly int _axisCount;

        public InputInfo(int axiscount, int index, string name)
        {
            Name=name;
            _axisCount = axiscount;
            MyIndex = index;
            _combo_values = new ObservableCollection<string>();
            ResetComboValues();
            _combo_values.CollectionChanged += ComboValuesOnCollectionChanged;
        }

        public event EventHandler ComboSelectionReset;

        public event EventHandler ComboXAxisSelected;

        public event EventHandler ComboYAxisSelected;

        public virtual event NotifyCollectionChangedEventHandler ComboValuesChanged;

        public IEnumerable<string> ComboValues
        {
            get
            {
                Detect();
                return _combo_values;
            }
        }

        /// <summary>
        /// ComboValues.Count() includes the axis entries. An out-of-range selection falls back to
        /// the middle entry, for example 7 entries gives floor(3.5) = 3, or to 0 when there is at
        /// most one entry.
        /// </summary>
        public void OnChangeComboValues()
        {
            OnPropertyChanged(() => ComboValues);
            int nmax = ComboValues.Count();
            if (SelectedComboIndex >= nmax)
                SelectedComboIndex = nmax > 1 ? (int)Math.Floor(nmax / 2.0) : 0;
        }

        /// <summary>
        /// Builds the list, the index map and the reference array only once, while _dvals is still
        /// null.
        /// </summary>
        private void internalInit()
        {
            if (_dvals == null)
            {
                _dvals = new List<double>(_values);
                _val_indexes = new Dictionary<double, int>(_values.Count);
                int i = 0;
                foreach (double val in _dvals)
                    _val_indexes[val] = i++;
                _references=new int[_dvals.Count];
            }
        }

        public void StartUpdateComboValues()
        {
            for (int i = 0; i < _references.Length; i++)
                _references[i] = 0;
        }

        public double CurrentValue
        {
            get
            {
                // With no selection the current value reads as 0 rather than indexing.
                if (SelectedIndex < 0)
                    return 0;
                internalInit();
                return _dvals[SelectedIndex];
            }
        }

        public int SelectedIndex
        {
            get { return _selected_index; }
            private set
            {
                if (_selected_index != value)
                {
                    _selected_index = value;
                    OnPropertyChanged(() => SelectedIndex);
                }
            }
        }

        public double MinVal
        {
            get
            {
                Detect();
                return _min;
            }
        }

        public double MaxVal
        {
            get
            {
                Detect();
                return _max;
            }
        }

        public double Step
        {
            get
            {
                Detect();
                // _minStep stays NaN with fewer than two values, so the step falls back to 1.
                return double.IsNaN(_minStep) ? 1 : _minStep;
            }
        }

        public void Update(InputInfoState state)
        {
            if (MyIndex == state.MyIndex)
            {
                SelectedComboIndex = state.SelectedComboIndex;
            }
        }

        /// <summary>
        /// Example: with two axes, combo index 5 selects value index 3. Index -1 raises
        /// ComboSelectionReset, 0 raises ComboXAxisSelected and 1 raises ComboYAxisSelected.
        /// SelectedIndex keeps its old value while an axis is chosen.
        /// </summary>
        public int SelectedComboIndex
        {
            get { return _selectedComboIndex; }
            set
            {
                if (_selectedComboIndex != value)
                {
                    _selectedComboIndex = value;
                    if (_selectedComboIndex >= _axisCount)
                        SelectedIndex = _selectedComboIndex - _axisCount;
                    else
                    {
                        if (_selectedComboIndex < 0)
                            ComboValuesOnSelectionReset();
                        if (_selectedComboIndex < _axisCount)
                            ComboValuesOnAxisSelected();
                    }
                    OnPropertyChanged(() => SelectedComboIndex);
                }
            }
        }

        public IList<double> Values
        {
            get
            {
                internalInit();
                return _dvals;
            }
        }

        public double Interval
        {
            get
            {
                // Also gives 100 for a single value, where max equals min, and for no values,
                // where the NaN comparison is false.
                return MaxVal > MinVal ? MaxVal - MinVal : 100;
            }
        }

        public InputInfoState State
        {
            get
            {
                return new InputInfoState { MyIndex = MyIndex, SelectedComboIndex = SelectedComboIndex };
            }
        }

        /// <summary>
        /// Marking the type Unknown makes the next Detect rescan all values.
        /// </summary>
        public bool Add(double InputValue)
        {
            _type = ResultCompleteType.Unknown;
            return _values.Add(InputValue);
        }

        /// <summary>
        /// Returns the absolute difference regardless of argument order.
        /// </summary>
        static double step(double prev, double val)
        {
            return val > prev ? val - prev : prev - val;
        }

        /// <summary>
        /// The values arrive in ascending order, so the first is the minimum and the last the
        /// maximum. _minStep becomes the smallest gap between neighbours. The type stays Full only
        /// while every gap matches the first gap within Utils.Epsilon. Example: 0, 0.5, 1 gives
        /// Full with step 0.5, while 1, 2, 3, 5 gives gaps 1, 1, 2, so the type becomes GA and
        /// _step is NaN.
        /// </summary>
        private void Detect()
        {
            if (_type != ResultCompleteType.Unknown)
                return;

            double prev = double.NaN;
            foreach (double val in _values)
            {
                if (double.IsNaN(prev))
                {
                    _min = val;
                    _max = val;
                    _type = ResultCompleteType.Full;
                }
                else
                {
                    if (val < _min)
                        _min = val;
                    if (val > _max)
                        _max = val;
                    double cstep = step(val,prev);
                    if (double.IsNaN(_minStep))
                        _minStep = cstep;
                    else if (cstep < _minStep)
                        _minStep = cstep;
                    if (ResultCompleteType.Full == _type)
                    {
                        if (double.IsNaN(_step))
                            _step = cstep;
                        else
                        {
                            double cdif = step(val, prev);
                            double check = cdif > _step ? cdif - _step : _step - cdif;
                            // Проверяем, совпадают ли оба вычисленных шага
                            if (check > Utils.Epsilon)
                            {
                                _step = double.NaN;
                                _type = ResultCompleteType.GA;
                            }
                        }
                    }
                }
                prev = val;
            }

            // Выставляем значения комбо бокса
            UpdateComboValues();
        }

        private void UpdateComboValues()
        {
            ResetComboValues();
            // A single format is chosen from all the values, so the entries display consistently.
            string format = Values.ToArray().GetStringFormatForValues();
            foreach (double val in Values)
                _combo_values.Add(val.ToString(format));
        }

        private void ResetComboValues()
        {
            _combo_values.Clear();
            if (_axisCount > 0)
                _combo_values.Add(Resources.XAxis);
            if (_axisCount > 1)
                _combo_values.Add(Resources.YAxis);
        }

        private void ComboValuesOnSelectionReset()
        {
            var eh = ComboSelectionReset;
            if (eh != null)
                eh(this,new EventArgs());
        }

        private void ComboValuesOnAxisSelected()
        {
            switch (_selectedComboIndex)
            {
                case 0:
                    {
                        var eh = ComboXAxisSelected;
                        if (eh != null)
                           eh(this, new EventArgs());
                        break;
                    }
                case 1:
                    {
                        var eh = ComboYAxisSelected;
                        if (eh != null)
                           eh(this, new EventArgs());
                        break;
                    }
            }
        }

        /// <summary>
        /// Forwards the inner collection's change events with the collection itself as the sender.
        /// </summary>
        private void ComboValuesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var eh = ComboValuesChanged;
            if (eh != null)
                eh(sender, notifyCollectionChangedEventArgs);
        }

        /// <summary>
        /// The lookup needs an exact key, so a value that isn't stored throws KeyNotFoundException.
        /// </summary>
        public int IndexOf(double d)
        {
            internalInit();
            return _val_indexes[d];
        }

        /// <summary>
        /// inputIndex is a value index into _dvals, not a combo index.
        /// </summary>
        public void AddRefIndex(int inputIndex)
        {
            _references[inputIndex] += 1;
        }

        public void CheckReferences()
        {
            // Проверяем, только значения, а не плоскости
            if (SelectedComboIndex < _axisCount)
                return;

            // Looks for the nearest referenced value below and above the current one. On a tie the
            // lower one wins. Example: selected 4, prev 2, next 5 gives distances 2 and 1, so 5 is
            // chosen.
            if (_references[SelectedIndex] < 1)
            {
                int prev = check_prev();
                int next = check_next();
                int idx = SelectedIndex;
                if (prev < 0)
                    idx = next;
                else if (next < 0)
                    idx = prev;
                else
                    idx = SelectedIndex - prev > next - SelectedIndex ? next : prev;
                SelectedComboIndex = _axisCount + idx;
            }
        }

        private int check_next()
        {
            for (int idx = SelectedIndex < 0 ? 0 : SelectedIndex; idx < _references.Length; idx++)
                if (_references[idx] > 0)
                    return idx;
            return -1;
        }

        private int check_prev()
        {
            for (int idx = SelectedIndex; idx >= 0; --idx)
                if (_references[idx] > 0)
                    return idx;
            return -1;
        }

        /// <summary>
        /// Takes the last value within Utils.Epsilon of dval. If none matches, the first value,
        /// index 0, is selected.
        /// </summary>
        public void Select(double dval)
        {
            int idx = 0;
            for (int i = 0; i < Values.Count; i++)
            {
                double xx = step(dval, Values[i]);
                if (xx < 0)
                    xx = -xx;
                if (xx <= Utils.Epsilon)
                    idx = i;
            }
            SelectedComboIndex = _axisCount + idx;
        }
    }
}
