/*
 * Keeps a set of input columns taken from an IORData table and lets the user mark up to AxisCount
 * of them as plot axes, while every other input holds one chosen value. Assigning ORData builds
 * one InputInfo per column through the lazy indexer, records each cell's position in its column's
 * value list, and sets the starting combo selections. After that, InputInfo events drive the axis
 * bookkeeping and the narrowing of the values other inputs can still offer. InputSelectorState is
 * a serializable snapshot that State produces and Update(InputSelectorState) applies back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using BrineLia;

using ORV.OResultData;

namespace ORV.Controls
{
    /// <summary>
    /// Snapshot of a selector: the axis count, the chosen X and Y input indexes (-1 means none),
    /// and one InputInfoState per input in column order.
    /// </summary>
    [Serializable]
    public class InputSelectorState : ISerializable
    {
        /// <summary>
        /// GetObjectData writes this under "Version", but the deserializing constructor reads only
        /// the four data keys.
        /// </summary>
        public static int Version = 1;
        public int AxisCount { get; set; }
        public List<InputInfoState> States { get; set; }
        public int AxisX { get; set; }
        public int AxisY { get; set; }
        public InputSelectorState()
        {
            AxisCount = 0;
            States = new List<InputInfoState>();
            AxisX = -1;
            AxisY = -1;
        }
        //Конструктор используется при дессериализации.
        public InputSelectorState(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
            // Key names must match those written in GetObjectData; GetInt32 throws a
            // SerializationException when a key is absent.
            AxisCount = info.GetInt32("AxisCount");
            AxisX = info.GetInt32("AxisX");
            AxisY = info.GetInt32("AxisY");
            States = (List<InputInfoState>)info.GetValue("States", typeof(List<InputInfoState>));
        }
        //Даный метод неслучайно повторяет конструктор, используемый при дессериализации. Не зря пишут в книжках,что они должны быть парными.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
            info.AddValue("Version", Version);
            info.AddValue("AxisCount", AxisCount);
            info.AddValue("AxisX", AxisX);
            info.AddValue("AxisY", AxisY);
            info.AddValue("States", States);
        }

        /// <summary>
        /// Value comparison: axis fields first, then States element by element in order. Two null
        /// lists count as equal, and one null list against a non-null one does not.
        /// </summary>
        public Boolean Compare(object obj)
        {
            var compState = obj as InputSelectorState;
            if (compState == null)
            {
                return false;
            }

            if (AxisCount != compState.AxisCount)
                return false;
            if (AxisX != compState.AxisX)
                return false;
            if (AxisY != compState.AxisY)
                return false;

            if (States != null && compState.States != null)
            {
                if (States.Count != compState.States.Count)
                    return false;

                if (States.Count > 0)
                {
                    for (int i = 0; i < States.Count; i++)
                    {
                        if (!States[i].Compare(compState.States[i]))
                            return false;
                    }
                }
            }
            else if (States != null || compState.States != null)
                return false;

            return true;
        }

    }
    /// <summary>
    /// Base for selectors with a fixed number of axes. Derived classes supply AxisCount and IsValid
    /// and react to axis changes through the two hooks. ORData must be assigned before indexing,
    /// enumerating or taking State, because _inputs is created only then.
    /// </summary>
    public abstract class InputSelector : IEnumerable<InputInfo>
    {
        private string _name = "";
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public abstract int AxisCount
        {
            get;
        }
        /// <summary>
        /// The protected axis setters call these only when the stored index actually changes.
        /// </summary>
        protected abstract void OnAxisXChanged();
        protected abstract void OnAxisYChanged();
        public abstract bool IsValid
        {
            get;
        }
        private int _axisX = -1;
        private int _axisY = -1;
        /// <summary>
        /// The fields already hold -1, so these assignments leave the change hooks uncalled.
        /// </summary>
        public InputSelector()
        {
            InputsCompleteType = ResultCompleteType.Unknown;
            _selectedAxisXInput = -1;
            _selectedAxisYInput = -1;
        }
        protected virtual int _selectedAxisYInput
        {
            get
            {
                return _axisY;
            }
            set
            {
                if (value != _axisY)
                {
                    _axisY = value;
                    OnAxisYChanged();
                }
            }
        }
        /// <summary>индекс в collection базовом : InputNames </summary>
        protected virtual int _selectedAxisXInput
        {
            get
            {
                return _axisX;
            }
            set
            {
                if (value != _axisX)
                {
                    _axisX = value;
                    OnAxisXChanged();
                }
            }
        }

        public ResultCompleteType InputsCompleteType { get; private set; }
        /// <summary>
        /// The setter stores the data before calling analyse_inputs because that method reads back
        /// through the getter. The completeness reported afterwards is the data's own, replacing
        /// the Full that analyse_inputs sets.
        /// </summary>
        public IORData ORData
        {
            get
            {
                if (_data == null)
                    throw new ArgumentNullException("get ORData");
                return _data;

            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("set ORData");
                _data = value;
                analyse_inputs();
                InputsCompleteType = _data.DataTypeComplete;
            }
        }

        /// <summary>
        /// No pairing by index happens here: every input receives every state in turn.
        /// </summary>
        public void Update(List<InputInfoState> inputs)
        {
            foreach (var inInfo in inputs)
            {
                foreach (var info in _inputs)
                {
                    info.Update(inInfo);
                }
            }
        }

        /// <summary>
        /// Axis indexes are checked only against the upper bound, so -1 (no axis) passes. Y is
        /// applied only when the selector has two or more axes. The axes are set before the
        /// per-input states are applied.
        /// </summary>
        public void Update(InputSelectorState state)
        {
            if (state.AxisCount != AxisCount)
            {
                throw new ArgumentException("state.AxisCount");
            }
            if (state.AxisX >= _inputs.Count)
            {
                throw new ArgumentOutOfRangeException("state.AxisX");
            }
            _selectedAxisXInput = state.AxisX;
            if (AxisCount > 1)
            {
                if (state.AxisY >= _inputs.Count)
                {
                    throw new ArgumentOutOfRangeException("state.AxisY");
                }
                _selectedAxisYInput = state.AxisY;
            }
            Update(state.States);
        }

        private List<InputInfo> _inputs;
        private IORData _data;

        /// <summary>
        /// Counts the data's InputNames and returns 0 while no data or no names are set, so the
        /// indexer rejects every index in that case.
        /// </summary>
        public uint Count
        {
            get
            {
                if (_data == null)
                    return 0;
                if (ORData.InputNames == null)
                    return 0;
                return (uint)ORData.InputNames.Length;
            }
        }
        /// <summary>
        /// Builds a fresh state on every read; each input contributes its own State in list order.
        /// </summary>
        public InputSelectorState State
        {
            get
            {
                var state = new InputSelectorState()
                {
                    AxisCount = AxisCount,
                    AxisX = _selectedAxisXInput,
                    AxisY = _selectedAxisYInput,
                    States = new List<InputInfoState>(_inputs.Count)
                };
                foreach (var info in _inputs)
                {
                    state.States.Add(info.State);
                }
                return state;
            }
        }
        /// <summary>
        /// Creates an input on first access and appends it. This yields column order only when
        /// indexes are first requested in ascending order, as fill_inputs does on its first row.
        /// Axis-selection events are subscribed only for as many axes as AxisCount allows.
        /// </summary>
        public InputInfo this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException();
                if (index < _inputs.Count)
                {
                    return _inputs[index];
                }
                InputInfo info = new InputInfo(AxisCount, index, _data.SignalInputNames[index]);
                info.PropertyChanged += InputInfoOnPropertyChanged;
                info.ComboSelectionReset += InputInfoOnComboSelectionReset;
                if (AxisCount > 0)
                {
                    info.ComboXAxisSelected += InputInfoOnComboXAxisSelected;
                }
                if (AxisCount > 1)
                {
                    info.ComboYAxisSelected += InputInfoOnComboYAxisSelected;
                }
                _inputs.Add(info);
                return info;
            }
        }

        /// <summary>
        /// Moves the Y axis to the sender. Any other input still showing combo entry 1 (the Y axis)
        /// is pushed to entry AxisCount, the first entry past the axis choices.
        /// </summary>
        private void InputInfoOnComboYAxisSelected(object sender, EventArgs eventArgs)
        {
            var index = ((InputInfo)sender).MyIndex;
            foreach (var inputInfo in _inputs)
            {
                if (inputInfo.MyIndex != index &&
                    inputInfo.SelectedComboIndex == 1)
                {
                    inputInfo.SelectedComboIndex = AxisCount;
                }
            }
            _selectedAxisYInput = index;
        }

        /// <summary>
        /// Same as the Y handler, but for combo entry 0 (the X axis).
        /// </summary>
        private void InputInfoOnComboXAxisSelected(object sender, EventArgs eventArgs)
        {
            var index = ((InputInfo)sender).MyIndex;
            foreach (var inputInfo in _inputs)
            {
                if (inputInfo.MyIndex != index &&
                    inputInfo.SelectedComboIndex == 0 &&
                    AxisCount > 0)
                {
                    inputInfo.SelectedComboIndex = AxisCount;
                }
            }
            _selectedAxisXInput = index;
        }

        private void InputInfoOnComboSelectionReset(object sender, EventArgs eventArgs)
        {
            throw new Exception("Not Supported ResetSelection");
        }

        public event EventHandler InputValueSelected;
        /// <summary>
        /// The lock stops the combo changes made here from re-entering this method through
        /// InputInfoOnPropertyChanged. The finally block clears it even when an input throws.
        /// Reference collection runs inside the per-input loop, after each StartUpdateComboValues
        /// call.
        /// </summary>
        private void UpdateAvailableComboValueForOther(InputInfo info)
        {
            try
            {
                _isSelectedComboIndexEventLocked = true;
                foreach (InputInfo inputInfo in _inputs)
                {
                    inputInfo.StartUpdateComboValues();
                    UpdateReferenceIndexes(info);
                }
                CheckSelectedComboValues();
            }
            finally
            {
                _isSelectedComboIndexEventLocked = false;
            }
        }
        private void CheckSelectedComboValues()
        {
            foreach (InputInfo inputInfo in _inputs)
            {
                inputInfo.CheckReferences();
            }
        }

        /// <summary>
        /// For every row on which the changed input holds its selected value, each input records
        /// its own value index from that row through AddRefIndex.
        /// </summary>
        private void UpdateReferenceIndexes(InputInfo info)
        {
            for (int i = 0; i < ORData.RowCount; i++)
            {
                if (IsMyRow(info, i))
                {
                    foreach (InputInfo inputInfo in _inputs)
                    {
                        inputInfo.AddRefIndex(_inputIndexes[i, inputInfo.MyIndex]);
                    }

                }
            }
        }
        /// <summary>
        /// A row matches when this input's cell on it sits at the input's SelectedIndex in its
        /// value list.
        /// </summary>
        private bool IsMyRow(InputInfo info, int row)
        {
            return (_inputIndexes[row, info.MyIndex] == info.SelectedIndex);
        }

        private bool _isSelectedComboIndexEventLocked = false;
        /// <summary>
        /// A SelectedIndex change only notifies listeners. A SelectedComboIndex change at or beyond
        /// AxisCount means the input left any axis role. For example, with AxisCount 2, index 2 or
        /// higher is a value and not an axis. Any axis that pointed at this input is then cleared
        /// before the other inputs' combo values are recomputed.
        /// </summary>
        private void InputInfoOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var inpInfo = ((InputInfo)sender);
            var newValue = inpInfo.SelectedComboIndex;
            var myIndex = inpInfo.MyIndex;
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SelectedIndex":
                    NotifyInputValueSelected();
                    break;
                case "SelectedComboIndex":
                    if (newValue >= AxisCount)
                    {
                        if (myIndex == _selectedAxisXInput)
                        {
                            _selectedAxisXInput = -1;
                        }
                        if (myIndex == _selectedAxisYInput)
                        {
                            _selectedAxisYInput = -1;
                        }
                        if (!_isSelectedComboIndexEventLocked)
                        {
                            UpdateAvailableComboValueForOther(inpInfo);
                        }
                    }
                    break;
            }
        }

        private void NotifyInputValueSelected()
        {
            var h = InputValueSelected;
            if (h != null)
                h(this, new EventArgs());
        }

        /// <summary>
        /// fill_inputs must run before fill_indexes, since the index matrix looks up positions in
        /// the value lists that fill_inputs builds. With no rows no inputs exist, and the method
        /// stops before setting any selection.
        /// </summary>
        private void analyse_inputs()
        {
            InputsCompleteType = ResultCompleteType.Full;

            int cnt = ORData.InputNames.Length;
            int rowCnt = ORData.RowCount;
            fill_inputs(cnt, rowCnt);
            fill_indexes(cnt, rowCnt);
            Int32 axisCount = 0;
            if (_inputs.Count == 0)
            {
                return;
            }
            // The first AxisCount inputs become the axes in order: input 0 gets combo 0 (X), input
            // 1 gets combo 1 (Y).
            foreach (var inp in _inputs)
            {
                if (axisCount >= AxisCount)
                    break;
                inp.SelectedComboIndex = axisCount++;
            }
            for (int i = AxisCount; i < ORData.InputNames.Length; i++)
            {
                InputInfo inp = _inputs[i];
                // Picks the middle value. With AxisCount 1 and an input of 5 values, Floor(5/2) =
                // 2, so the combo index is 1 + 2 = 3. Only these non-axis inputs get the
                // inf_PropertyChanged subscription.
                inp.SelectedComboIndex = AxisCount + (int)Math.Floor((double)inp.Values.Count / 2);
                inp.PropertyChanged += inf_PropertyChanged;
            }

        }
        /// <summary>
        /// Rows by input columns: each cell holds the position of that row's value within the
        /// column's InputInfo value list.
        /// </summary>
        private int[,] _inputIndexes = null;
        /// <summary>
        /// When one non-axis input changes its combo selection, every other input is told to
        /// refresh its combo values.
        /// </summary>
        void inf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InputInfo inp = sender as InputInfo;
            if (inp != null && e.PropertyName == Notify.GetPropertyName(() => inp.SelectedComboIndex))
            {
                foreach (var i in _inputs)
                {
                    if (i != inp)
                        i.OnChangeComboValues();
                }
            }
        }
        private void fill_indexes(int cnt, int rows)
        {
            _inputIndexes = new int[rows, cnt];
            for (uint row = 0; row < rows; row++)
            {
                for (Int32 col = 0; col < cnt; col++)
                {
                    _inputIndexes[row, col] = this[col].IndexOf(ORData.Input[row, col]);
                }
            }
        }

        /// <summary>
        /// The first row creates the inputs through the indexer in column order, and every row then
        /// adds its cell to the matching input.
        /// </summary>
        private void fill_inputs(int cnt, int rows)
        {
            _inputs = new List<InputInfo>(cnt);
            for (uint row = 0; row < rows; row++)
            {
                for (Int32 col = 0; col < cnt; col++)
                {
                    this[col].Add(ORData.Input[row, col]);
                }
            }
        }

        #region IEnumerable<InputInfo_> Members

        public IEnumerator<InputInfo> GetEnumerator()
        {
            return _inputs.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion


    }
    /// <summary>
    /// Selector with one axis: only X is tracked, and it is valid once an input has been chosen for
    /// X.
    /// </summary>
    public class SingleAxisInputSelector : InputSelector
    {
        public SingleAxisInputSelector()
        {
            // The base constructor has already set -1, so this changes the value and calls
            // OnAxisXChanged; no handler can be attached yet at that point.
            _selectedAxisXInput = 0;
        }
        public override int AxisCount
        {
            get { return 1; }
        }
        protected override void OnAxisXChanged()
        {
            var h = AxisXChanged;
            if (h != null)
                h(this, new EventArgs());
        }

        protected override void OnAxisYChanged()
        {
            throw new NotImplementedException();
        }
        public event EventHandler AxisXChanged;
        public Int32 SelectedAxisX
        {
            get
            {
                return _selectedAxisXInput;
            }
        }
        public override bool IsValid
        {
            get
            {
                return _selectedAxisXInput >= 0;
            }
        }
    }
    /// <summary>
    /// Reports zero axes, so the indexer subscribes no axis events and analyse_inputs turns every
    /// input into a value input.
    /// </summary>
    public class NoAxisInputSelector : SingleAxisInputSelector
    {
        public NoAxisInputSelector() { }
        public override int AxisCount { get { return 0; } }
        public override bool IsValid
        {
            get { throw new Exception("Not use this"); }
        }
    }
    /// <summary>
    /// Observable list of selectors, so bound views see selectors being added or removed.
    /// </summary>
    public class SurfacesInputSettings : System.Collections.ObjectModel.ObservableCollection<InputSelector>
    {
        public SurfacesInputSettings() { }
    }
}
