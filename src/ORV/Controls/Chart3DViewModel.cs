/*
 * Holds the state behind a 3D surface chart. The chart plots one function over two chosen input
 * signals, for the current optimization data and for any extra result files the user loads.
 * Assigning ORData resets the chart to one surface. Changing the axis or function selection, the
 * input values or the figure settings rebuilds every surface maker through OnRebuildSurface, which
 * also merges their ranges into one shared DataRange. The view then asks for models, the axis box
 * and projection updates, which all use that shared range. Backup, restore and file save/load
 * capture this state, write extra surfaces to separate ORS files, and later rebuild from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using ORV.OResultData;
using ORV.Properties;
using ProductPathInfo;
using BrineLia;
using WPFChart3D;

namespace ORV.Controls
{
    /// <summary>
    /// Класс - основа для работы с графиком трехмерных поверхностей
    /// Содержит методы для анализа координат мыши относительно аксонометрии и объекты предоставления в xaml
    /// </summary>
    public class Chart3DViewModel : Notify, IDisposable
    {
	    /// <summary>
		/// ссылка на интерфейс к данным
		/// </summary>
		private IORData _data;
		/// <summary>
		/// Joins the wireframe geometry of all surface makers into one list, in maker order, so
		/// overlaid surfaces show their grids together.
		/// </summary>
		public IEnumerable<Geometry> WireFrameSurfaceModel 
		{ 
			get
			{
			    List<Geometry> wireList= new List<Geometry>();
			    foreach (var entry in _maker)
			    {
			        wireList.AddRange(entry.WireFrameSurfaceModel);
			    }

                return wireList;
			}
		}
	    #region INPUTS

		/// <summary>
		/// Indices into the data's input signal names; -1 means nothing is selected yet, which
		/// makes IsValidAxisSelect false.
		/// </summary>
		private int _xInp = -1;
		private int _yInp = -1;
		/// <summary>
		/// Index into the data's function names, used for the Z axis; -1 means nothing is selected,
		/// which suppresses any rebuild.
		/// </summary>
		private int _fIdx = -1;

        public int SelectedAxisXInput 
        { 
            get { return _xInp; }
            set
            {
                if (value != _xInp)
                {
                    _xInp = value;
                    // The cached axis name is refreshed only for a real index, so it keeps the
                    // last valid name when the index drops to -1.
                    if (_xInp >= 0)
                    {
                        _xName = _data.SignalInputNames[_xInp];
                    }

					OnPropertyChanged(() => SelectedAxisXInput);
                    // With a valid pair of axes every surface is rebuilt. Otherwise all makers are
                    // dropped and Model is notified, so the view shows no stale surface.
                    if (IsValidAxisSelect)
                        OnRebuildSurface(true);
                    else
                    {
                        _maker.Clear();
                        OnPropertyChanged(() => "Model");
                    }
                }    
            }
        }
        public int SelectedAxisYInput 
        {
           get { return _yInp; }

            set
            {
                if (value != _yInp)
                {
                    _yInp = value;
                    // Clamps the index to the last input of InputSelector, e.g. a value of 7 with
                    // 5 inputs becomes 4. The X setter has no such clamp.
                    if (_yInp > InputSelector.Count - 1)
                        _yInp = (int)InputSelector.Count - 1;
                    if (_yInp >= 0)
                    {
                        _yName = _data.SignalInputNames[_yInp];
                    }
                    OnPropertyChanged(() => SelectedAxisYInput);
                    if (IsValidAxisSelect)
                        OnRebuildSurface(true);
                    else
                    {
                        _maker.Clear();
                        OnPropertyChanged(() => "Model");
                    }

                }
            }
        }

        public int SelectedFunctionIndex 
		{ 
			get { return _fIdx; }

            set
            {
                if (value != _fIdx)
                {
                    _fIdx = value;
                    if (_fIdx >= 0)
                    {
                        _zName = _data.FuncNames[_fIdx];
                    }
                    OnPropertyChanged(() => SelectedFunctionIndex);
                    // Unlike the axis setters, an invalid axis pair leaves the existing makers in
                    // place instead of clearing them.
                    if(IsValidAxisSelect)
                        OnRebuildSurface(true);
                } // if (value != _fIdx)
            }
		}

		
        /// <summary>
        /// True only when both axes are selected, differ and index existing input signals; e.g.
        /// X=2,Y=2 or Y beyond SignalInputNames.Length gives false.
        /// </summary>
        public bool IsValidAxisSelect
        {
            get
            {
                if (SelectedAxisXInput < 0)
                    return false;
                if (SelectedAxisYInput < 0)
                    return false;
                if (SelectedAxisXInput == SelectedAxisYInput)
                    return false;

                if (SelectedAxisXInput >= _data.SignalInputNames.Length)
                    return false;

                if (SelectedAxisYInput >= _data.SignalInputNames.Length)
                    return false;

                return true;
            }
        }

	    /// <summary>
	    /// Rebuilds one maker per surface entry, using the same index k into surfacesSettings and
	    /// surfacesInputSettings, so both collections must stay the same length and order. Nothing
	    /// happens until a function is selected. The shared range is reset first and then extended
	    /// by each maker's range.
	    /// </summary>
	    public void OnRebuildSurface(bool is_notify_model)
        {
            if (SelectedFunctionIndex >= 0)
            {
                _maker.Clear();
                _fullRange.resetMinMax();
                // The axis validity check is part of the loop condition, so an invalid selection
                // leaves _maker empty after the Clear.
                for (int k = 0; IsValidAxisSelect && k < surfacesSettings.Count; k++)
                {
                    var selector = (NoAxisInputSelector)surfacesInputSettings[k];
                    var settings = surfacesSettings[k];
                    // A plain maker is always built first, because its IsFullData decides
                    // IsSurfaceAvailable even when the entry is then drawn as a scattered figure.
                    ISurfaceCreator maker = new PlainSurfaceMaker(selector, selector.ORData, _fIdx, settings.ColoringType, _xInp, _yInp);
                    settings.IsSurfaceAvailable = ((SurfaceMaker)maker).IsFullData;
                    if (settings.SurfaceType != ESurfaceType.ePlain)
                        maker = new Chart3D.ScatteredSurfaceMaker(selector, selector.ORData, _fIdx, settings.FigureColor, settings.FigureSize, _xInp, _yInp);
                    // Every surface, plain or scattered, extends the common range, so all of them
                    // share one coordinate box.
                    _fullRange.update(maker.Range);
                    _maker.Add(maker);
                }
                if (is_notify_model)
                {
                    OnPropertyChanged(() => "Model");
                }
            }
	    }


        /// <summary>
        /// перечень осей возможного построения графика
        /// </summary>
	    public NoAxisInputSelector InputSelector { get; private set; }

        /// <summary>
        /// перечень функций, от которых зависят оси координат
        /// </summary>
	    public string[] Functions
	    {
		    get
		    {
			    // Throws instead of returning null, so no data loaded yet shows up as an exception
			    // in callers such as the ORData setter.
			    if(_data==null)
					throw new NullReferenceException("get Functions");
				return _data.FuncNames;
             }
	    }

        /// <summary>
        /// перечень входных сигналов, которые доступны в исследуемом ors
        /// </summary>
	    public string[] Inputs
	    {
		    get
		    {
			    if(_data==null)
				    throw new NullReferenceException("get Inputs");
			    return _data.SignalInputNames;
		    }
	    }
        


	    public IORData ORData
		{
			get
			{
				if (_data == null)
					throw new NullReferenceException("get ORData");

				return _data;
			}
			// Resets the chart to a single surface for the new data. A fresh selector becomes
			// surface 0, with default deep coloring and a three-colour gradient, and only that
			// first entry gets the settings-change handler. Every settings entry gets its own copy
			// of the function names. Finally function 0 and axes 0 and 1 are selected, which can
			// trigger rebuilds through those setters.
			set
			{
                if (value == null)
					throw new NullReferenceException("set ORData");
                
                _data = value;

                NoAxisInputSelector cis = new NoAxisInputSelector();
                // The shared InputSelector, which supplies axis labels and the structure check for
                // loaded files, follows the new data. The new selector cis holds the per-surface
                // input values.
                InputSelector.ORData = _data;
                cis.ORData = _data;
				cis.InputValueSelected += InputSelectorOnInputValueSelected;
	            cis.Name = Resources.CurrentOptimizationResults;

                surfacesInputSettings.Clear();
                surfacesSettings.Clear();
			    surfacesSettings.Add(new SurfacePaprms(cis.InputsCompleteType)
			    {
                   FigureColor = Colors.Orange,
                   FigureSize = 3,
                   ColoringType = EColoringType.eDeep,
                   Color1 = Color.FromRgb(0,0,255),
                   Color2 = Color.FromRgb(0,255,0),
                   Color3 = Color.FromRgb(255,0,0)
			    });
				surfacesSettings[0].PropertyChanged += OnChangeSurfaceSettings;
                foreach (var ss in surfacesSettings) 
                {
                    ss.Functions = new string[Functions.Length];
                    Functions.CopyTo(ss.Functions, 0);
                }

                surfacesInputSettings.Add(cis);


			    // The function is set before the axes, so the axis setters already see a valid
			    // function index when they try to rebuild. Each setter acts only if the value
			    // actually changes.
			    SelectedFunctionIndex = 0;

			    SelectedAxisXInput = 0;
				SelectedAxisYInput = 1;
			}
		}

        protected ORVViewModel _orvVM;
        public ORVViewModel OrvVM
        {
            get { return _orvVM; }
            // Moves the parent property-change subscription from the old parent to the new one, so
            // no handler stays attached to a replaced parent.
            protected set
            {
                if (_orvVM != null)
                    _orvVM.PropertyChanged -= ParentOnPropertyChanged;
                _orvVM = value;
                if (_orvVM != null)
                    _orvVM.PropertyChanged += ParentOnPropertyChanged;
            }
        }

        /// <summary>
        /// для отрисовки поверхности
        /// </summary>
		public ObservableCollection<SurfacePaprms> surfacesSettings { get; set; }

        /// <summary>
        /// для выбора координат и функций
        /// </summary>
		public ObservableCollection<InputSelector> surfacesInputSettings { get; set; }

	    /// <summary>
	    /// The first maker only, i.e. the surface of the current data. The projection and camera
	    /// updates go to it alone.
	    /// </summary>
	    public ISurfaceCreator Surface
	    {
		    get
		    {
			    if (_maker.Count <= 0)
				    return null;

			    return _maker[0];
		    }
	    }
	    #endregion INPUTS

	    #region ИЗМЕНЕНИЕ ОТОБРАЖЕНИЯ
		/// <summary>
		/// отрисовывать ли водную поверхность поверх картинки
		/// </summary>
		protected bool _isWaterLevelVisible;

		public bool IsWaterLevelVisible
		{
		    get { return _isWaterLevelVisible; }
            set
            {
                // Notifies only on a real change, to avoid redundant redraws.
                if (_isWaterLevelVisible != value)
                {
                    _isWaterLevelVisible = value;
                    OnPropertyChanged(() => IsWaterLevelVisible);
                }
            }
		}

        bool _isDisabledMessage3DHollowData = false;
        public bool IsDisabledMessage3DHollowData
        {
            get { return _isDisabledMessage3DHollowData; }
            set { _isDisabledMessage3DHollowData = value; }
        }

        /// <summary>
        /// высота водной поверхности
        /// </summary>
	    protected double _waterLevelAltitudePosition;

	    /// <summary>
	    /// флаг - отрисовывать ли график в каркасном представлении или закрашивать
	    /// </summary>
	    protected bool _isWireframe;

	    public bool IsWireframe
	    {
            get { return _isWireframe; }
            set
            {
                if (_isWireframe != value)
                {
                    _isWireframe = value;
                    OnPropertyChanged(() => IsWireframe);
                }
            }
	    }

	    public double WaterLevelAltitudePosition
        {
            get { return _waterLevelAltitudePosition; }
            set
            {
                // The new altitude is always stored, but the change is announced only while the
                // water level is visible, so a hidden plane does not cause redraws.
                if (_waterLevelAltitudePosition != value)
                {
                    _waterLevelAltitudePosition = value;
                    if(_isWaterLevelVisible)
                        OnPropertyChanged(() => WaterLevelAltitudePosition);
                }
            }
        }
        #endregion ИЗМЕНЕНИЕ ОТОБРАЖЕНИЯ

        #region AXIS

		/// <summary>
		/// Union of all makers' ranges, rebuilt in OnRebuildSurface. createModels hands it to each
		/// maker and MakeAxisModel sizes the axis box from it.
		/// </summary>
		private DataRange _fullRange;

		/// <summary>
		/// описывает размерность графика и позиции линий и подпись шкалы
		/// </summary>
		private AxisBox _axisBox;

        /// <summary>
		/// возвращает модель куда входит модель заднего плана (абстрактные точки по которым рисуется сетка (регулируемый шаг)
		/// </summary>
		public IEnumerable<UIElement> Axis2DModel 
		{ 
			get
			{
				// Before MakeAxisModel has created the axis box, an empty list is returned so
				// bindings get no null.
				if (_axisBox == null)
					return new List<UIElement>();

				return _axisBox.Axis2DModel;
			}
		}

		#endregion AXIS

		#region PARENT

		/// <summary>
		/// передает положение уровня воды в родительскую модель
		/// </summary>
		public double WaterLevelPosition { set { _orvVM.SliderDValue = value; } }

		#endregion PARENT

		/// <summary>
		/// имена выбранных осей и функции
		/// </summary>
	    private string _xName;
	    private string _yName;
	    private string _zName;

	    public string xName
		{
			get { return _xName; }
		}
		public string yName
		{
			get { return _yName; }
		}
		public string zName
		{
			get { return _zName; }
		}

        /// <summary>
        /// построители поверхностей
        /// </summary>
	    protected List<ISurfaceCreator> _maker = new List<ISurfaceCreator>();

		/// <summary>
		/// ORData is assigned before OrvVM, so the rebuilds run by the ORData setter happen before
		/// the parent subscription exists. The display flags are copied straight into fields,
		/// without raising notifications.
		/// </summary>
		public Chart3DViewModel(ORVViewModel orvVM)
		{
            InputSelector = new NoAxisInputSelector();

		    surfacesSettings = new ObservableCollection<SurfacePaprms>();
            surfacesInputSettings = new ObservableCollection<InputSelector>();
			_fullRange = new DataRange();

		    if (orvVM != null && orvVM.Data != null)
		    {
				ORData =  orvVM.Data;
			    _isWaterLevelVisible = orvVM.ShowWaterLevel;
			    _isWireframe = orvVM.ShowGrid;
				_waterLevelAltitudePosition = orvVM.SliderValueAsWaterLevelAltitude ();

				OrvVM = orvVM;
		    }
		}

		/// <summary>
		/// Returns the visible vertex nearest to the mouse point across all surfaces, comparing
		/// squared screen distances so no square root is needed. Returns null when nothing is
		/// visible.
		/// </summary>
		public SurfaceMaker.Vertex3D SelectVertex(Point mousePt)
		{
			SurfaceMaker.Vertex3D retVal = null;
			double len2 = double.MaxValue;
			int k = 0;
			foreach (var entry in _maker)
			{
				//ищем
				foreach (var vertex in entry.VisiblePoints)
				{
					var v = mousePt - vertex.point;
					double l2 = v.LengthSquared;
					if (l2 < len2)
					{
						len2 = l2;
						retVal = vertex;
						// A vertex taken from any surface after the first gets ors_row -1, because
						// only surface 0's rows belong to _data. ApplyInput then ignores it.
						if (k > 0)
						{
							retVal.ors_row = -1;
						}
					}
				}
			  k++;
			}
			return retVal;
		}

		/// <summary>
		/// Gives every maker the shared range before it builds its model, so all surfaces are
		/// scaled into the same box. Returns null when there are no makers, when the range is
		/// invalid or when no models were produced.
		/// </summary>
		public IList<ModelVisual3D> createModels()
		{
		    if (_maker.Count == 0)
		        return null;
			List<ModelVisual3D> retVal = new List<ModelVisual3D>();

			foreach (var entry in _maker)
			{
				entry.Range = _fullRange;
				if(_fullRange.IsValid)
					retVal.AddRange( entry.MakeSurfaceModel());
			}

		    if (retVal.Count > 0)
		    {
		        return retVal;
		    }
		    return null;
		}

		#region VIEWPORT

		public void updateProjectionMatrix(TransformMatrix transform)
		{
			if (Surface != null)
			{
				Surface.UpdateProjectionMatrix(transform);
			}
		}

		public void updateCamera(Camera camera)
		{
			if (Surface != null)
			{
				Surface.UpdateCamera(camera);
			}
		}

		/// <summary>
		/// Unlike the projection and camera updates, this one reaches the 2D axis overlay and every
		/// maker.
		/// </summary>
		public void OnTransformChart(Viewport3D mainViewport, TransformMatrix transform)
		{
			if (_axisBox != null)
				_axisBox.update2DAxisModel(mainViewport, transform);
			foreach (var entry in _maker)
			{
				entry.OnTransformChart(mainViewport, transform);
			}
		}
		#endregion VIEWPORT

		/// <summary>
		/// Accepts a new data file only if every input of the current InputSelector has an input
		/// with the same name and index there. Extra inputs in the new file are allowed. On a
		/// mismatch it shows an error and returns null, and the caller then disposes the data.
		/// </summary>
		private NoAxisInputSelector LoadInputs(IORData data)
		{
			NoAxisInputSelector NewInputSelector = new NoAxisInputSelector();
			NewInputSelector.ORData = data;
			/// проверяем совпадение структуры к текущей
			foreach (InputInfo t in InputSelector)
			{
				string Name = t.Name;
				bool IsCoincide = false;
				foreach (InputInfo tt in NewInputSelector)
				{
					if (Name.Equals(tt.Name) && t.MyIndex == tt.MyIndex)
					{
						IsCoincide = true;
						break;
					}
				}
				if (!IsCoincide)
				{
					ProductPathInfo.ProductPathInfo.MessageBox(Resources.IncompatibleDataFile, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					return null;
				}
			}
			return NewInputSelector;
		}

		/// <summary>
		/// Uses the text after the last backslash, e.g. "C:\\runs\\a.ors" gives "&lt;LoadedFrom&gt;
		/// a.ors". A name without backslashes is used whole.
		/// </summary>
		private string nameFromFileName(string fname)
		{
			var arr = fname.Split('\\');
			return string.Format("{0} {1}", Resources.LoadedFrom, arr[arr.Length - 1]);
		}

        /// <summary>
        /// Lets the user pick a report or ORS file and adds it as an extra surface after the
        /// structure check. The surface gets yellow figures and the default gradient, and
        /// everything is rebuilt. Load failures, including null data, reach the catch and are shown
        /// as a message box.
        /// </summary>
        public void AddORSFile()
		{
			OpenFileDialog dlg = new OpenFileDialog();

			dlg.Filter = string.Format("{0}|*.MCReport|{1}|*.ors",
										Resources.FileFilter_MCReport,
										Resources.FileFilter_ors);
			dlg.FilterIndex = 0;
			if (dlg.ShowDialog() != true) 
				return;
			string fname = dlg.FileName;
			if (System.IO.File.Exists(fname))
			{
				try
				{
					bool is_temp_orsFile;
					string orsFileName;
					IORData new_data = Factory.createORData(fname, out is_temp_orsFile, out orsFileName);
					if (new_data == null)
						throw new Exception(string.Format(Resources.FileNotLoaded, fname));
					NoAxisInputSelector NewInputSelector = LoadInputs(new_data);
					if (NewInputSelector == null) 
					{
						new_data.Dispose();
						return;
					}

					NewInputSelector.Name = nameFromFileName(fname);

                    SurfacePaprms sPaprms = new SurfacePaprms(NewInputSelector.InputsCompleteType)
					{
						SourceFile = fname,
						SourceName = nameFromFileName(fname),
						ColoringType = EColoringType.eDeep,
						Color1 = Color.FromRgb(0, 0, 255),
						Color2 = Color.FromRgb(0, 255, 0),
						Color3 = Color.FromRgb(255, 0, 0),
						FigureColor = Colors.Yellow,
						FigureSize = 3
					};
					sPaprms.PropertyChanged += OnChangeSurfaceSettings;
					sPaprms.Functions = new string[Functions.Length];
					Functions.CopyTo(sPaprms.Functions, 0);
		            // The handlers are attached before the entries are added, so the new surface
		            // reacts to input and figure changes at once.
		            NewInputSelector.InputValueSelected += InputSelectorOnInputValueSelected;

                    // Settings and selector are added as a pair, which keeps the index match
                    // OnRebuildSurface relies on.
                    surfacesSettings.Add(sPaprms);
					surfacesInputSettings.Add(NewInputSelector);
					OnRebuildSurface(true);
				}
				catch (Exception e1)
				{
					ProductPathInfo.ProductPathInfo.MessageBox(e1.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}

			}
	    }

        /// <summary>
        /// Builds a new axis box from the shared range, with labels from the selected inputs and
        /// function. The axis box is replaced on each call, and Axis2DModel and OnTransformChart
        /// use the latest one. With an invalid range it returns an empty list and keeps the
        /// previous box.
        /// </summary>
        public IList<Visual3D> MakeAxisModel()
        {
            if (!_fullRange.IsValid)
                return new List<Visual3D>();
            _axisBox = new AxisBox(_fullRange, InputSelector[SelectedAxisXInput].Name, 
                                               InputSelector[SelectedAxisYInput].Name, _data.FuncNames[SelectedFunctionIndex]);
            return _axisBox.MakeAxisModel();
        }



        #region BACK-UP
		/// <summary>
		/// Snapshot of the selection, the display flags and every surface. The water level is
		/// stored as an int in thousandths, e.g. 12.3456 becomes 12345, so precision beyond that is
		/// lost.
		/// </summary>
		private Chart3DState State
		{
			get
			{
                  Chart3DState new_state = new Chart3DState();
                  new_state.SelectedFuncIndex = SelectedFunctionIndex;
                  new_state.SelectedXAxis = SelectedAxisXInput;
			      new_state.SelectedYAxis = SelectedAxisYInput;
                  new_state.ShowWaterLevel = _isWaterLevelVisible;
                  new_state.WaterLevelPosition = (int)(_waterLevelAltitudePosition*1000);
                  new_state.ShowGrid = _isWireframe;

                  for (int k = 0; k < surfacesSettings.Count; k++)
                  {
                      SurfaceNodeParams sn_params = new SurfaceNodeParams();
                      sn_params.Surface = new SurfaceState(surfacesSettings[k]);

                      InputSelector IS = surfacesInputSettings[k];
                      // Surface 0 uses the current data, so it gets no file. Every other surface's
                      // data is written to a new temp ORS file, which restore and LoadState
                      // reload.
                      if (k > 0)
                      {
                          sn_params.ORSFileName = Utils.TempFileName;
                          IS.ORData.SaveAsORS(sn_params.ORSFileName);
                      }
                      foreach (InputInfo input in IS)
                      {
						  sn_params.Inputs.Add(input.State);
                      }
                      new_state.Surfaces.Add(sn_params);
                  }

			      return new_state;
			}
		}

		protected Chart3DState backupState = new Chart3DState();
		
		/// <summary>
		/// Reads a state file with the restricted binder. It then trims back to the first surface,
		/// applies the saved surfaces and sets the selection fields directly, bypassing their
		/// setters, so only the one final rebuild runs. Any exception, including a missing file or
		/// a rejected type, yields false.
		/// </summary>
		public bool LoadState(string file_name)
		{
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter deserializer =
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new StateBinder() };
			try
			{
				using (System.IO.FileStream fs_st = new System.IO.FileStream(file_name ,System.IO.FileMode.Open))
				{
                    Chart3DState newState = (Chart3DState)deserializer.Deserialize(fs_st);
                    // Disposes the data of every loaded surface before removing it, keeping only
                    // surface 0, whose data is _data.
                    while (surfacesSettings.Count > 1)
                    {
                        surfacesInputSettings[surfacesInputSettings.Count - 1].ORData.Dispose();
                        surfacesSettings.RemoveAt(surfacesSettings.Count - 1);
                        surfacesInputSettings.RemoveAt(surfacesInputSettings.Count - 1);
                    }
                    for (int k = 0; k < newState.Surfaces.Count; k++)
                    {
                        if (k == 0)
                            UpdateCurrentState(newState.Surfaces[k]);
                        else
                            AddSurfaceState(newState.Surfaces[k]);
                    }
					_xInp = newState.SelectedXAxis;
					_yInp = newState.SelectedYAxis;
					_fIdx = newState.SelectedFuncIndex;
					_orvVM.Update3DState(newState);

					OnRebuildSurface(true);
					return true;
				}
			}
			catch (Exception )
			{

			}
			return false;
		}

		/// <summary>
		/// Допускает при чтении состояния только типы, из которых состоит Chart3DState
		/// </summary>
		internal sealed class StateBinder : System.Runtime.Serialization.SerializationBinder
		{
			/// <summary>
			/// Full type names allowed during deserialization; any other name makes BindToType
			/// throw.
			/// </summary>
			static readonly string[] StateTypes = { "ORV.Controls.Chart3DState", "ORV.Controls.SurfaceNodeParams", "ORV.Controls.SurfaceState",
				"ORV.Controls.ColorSerializable", "ORV.Controls.ESurfaceType", "ORV.Controls.EColoringType", "ORV.OResultData.InputInfoState" };

			/// <summary>
			/// The generic list of input states is matched separately, by its full name. Other
			/// names are resolved only inside the assembly that defines Chart3DState, whatever
			/// assemblyName says.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(List<InputInfoState>).FullName)
					return typeof(List<InputInfoState>);
				if (Array.IndexOf(StateTypes, typeName) < 0)
					throw new System.Runtime.Serialization.SerializationException(string.Format("Type {0} is not allowed", typeName));
				return typeof(Chart3DState).Assembly.GetType(typeName);
			}
		}
	    
		/// <summary>
		/// Surface 0 is updated in place, keeping its data and selector, and only its settings and
		/// input values are overwritten.
		/// </summary>
		private void UpdateCurrentState(SurfaceNodeParams state)
		{
			var cs = surfacesSettings[0];
			var st = state.Surface;
		    cs.updateFrom(st);
		    var inputSelector = surfacesInputSettings[0];
		    inputSelector.Update(state.Inputs);
		}

        /// <summary>
        /// Recreates an extra surface from its saved ORS file and settings. A missing file is
        /// skipped silently. Load and structure errors behave as in AddORSFile, except that no
        /// rebuild is run here; the caller does that once at the end.
        /// </summary>
        private void AddSurfaceState(SurfaceNodeParams state)
        {
            if (System.IO.File.Exists(state.ORSFileName))
            {
                try
                {
                    bool is_temp_orsFile;
                    string orsFileName;
                    IORData new_data = Factory.createORData(state.ORSFileName, out is_temp_orsFile, out orsFileName);
                    if (new_data == null)
                        throw new Exception(string.Format(Resources.FileNotLoaded, state.ORSFileName));
                    NoAxisInputSelector NewInputSelector = LoadInputs(new_data);
                    if (NewInputSelector == null)
                    {
                        new_data.Dispose();
                        return;
                    }

                    NewInputSelector.Name = state.Surface.Name;

                    SurfacePaprms sPaprms = new SurfacePaprms(NewInputSelector.InputsCompleteType)
                    {
                        SourceFile = state.ORSFileName,
                        SourceName = state.Surface.Name,
                        ColoringType = state.Surface.ColoringType,
                        Color1 = state.Surface.Color1,
                        Color2 = state.Surface.Color2,
                        Color3 = state.Surface.Color3,
                        FigureColor = state.Surface.FigureColor,
                        FigureSize = state.Surface.FigureSize
                    };
                    sPaprms.PropertyChanged += OnChangeSurfaceSettings;
                    sPaprms.Functions = new string[Functions.Length];
                    Functions.CopyTo(sPaprms.Functions, 0);

                    NewInputSelector.Update(state.Inputs);

                    NewInputSelector.InputValueSelected += InputSelectorOnInputValueSelected;

                    surfacesSettings.Add(sPaprms);
                    surfacesInputSettings.Add(NewInputSelector);
                }
                catch (Exception e1)
                {
                    ProductPathInfo.ProductPathInfo.MessageBox(e1.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

            }
        }

		/// <summary>
		/// Keeps a snapshot in memory. Taking it also writes temp ORS files for the extra surfaces,
		/// which restore reads back.
		/// </summary>
		public virtual void backUp()
		{
			backupState = State;
		}

		/// <summary>
		/// Same sequence as LoadState, but from the in-memory snapshot. Surfaces whose temp files
		/// are gone are skipped.
		/// </summary>
		public virtual void restore()
		{
            while (surfacesSettings.Count > 1)
            {
                surfacesInputSettings[surfacesInputSettings.Count - 1].ORData.Dispose();
                surfacesSettings.RemoveAt(surfacesSettings.Count - 1);
                surfacesInputSettings.RemoveAt(surfacesInputSettings.Count - 1);
            }
            for (int k = 0; k < backupState.Surfaces.Count; k++)
            {
                if (k == 0)
                    UpdateCurrentState(backupState.Surfaces[k]);
                else
                    AddSurfaceState(backupState.Surfaces[k]);
            }
			_xInp = backupState.SelectedXAxis;
			_yInp = backupState.SelectedYAxis;
			_fIdx = backupState.SelectedFuncIndex;
			_orvVM.Update3DState(backupState);
			OnRebuildSurface(true);
		}

		/// <summary>
		/// FileMode.Create overwrites an existing file. Extra surfaces are written to temp ORS
		/// files while the state is built. Any failure returns false.
		/// </summary>
		public bool SaveState(string file_name)
		{
			Chart3DState new_state = State;
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer =
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			try
			{
				using (System.IO.FileStream fs_st = new System.IO.FileStream(file_name, System.IO.FileMode.Create))
				{
					serializer.Serialize(fs_st, new_state);
					fs_st.Close();
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

        /// <summary>
        /// Only vertices from the current data carry a row of zero or more; nearest vertices from
        /// loaded surfaces were set to -1 by SelectVertex.
        /// </summary>
        public void ApplyInput(SurfaceMaker.Vertex3D selectedVertex, Window owner)
        {
            if (selectedVertex.ors_row >= 0)
				_data.ApplyRow(selectedVertex.ors_row, owner);
        }


		#endregion BACK-UP
		/// <summary>
		/// Starts at index 1, because surface 0 uses _data, which came from the parent, while the
		/// later surfaces opened their own data.
		/// </summary>
		public virtual void Dispose()
		{
			for (int i = 1; i < surfacesInputSettings.Count; i++)
			{
				surfacesInputSettings[i].ORData.Dispose();
			}
			if (_orvVM != null)
				_orvVM.PropertyChanged -= ParentOnPropertyChanged;
		}

	    /// <summary>
	    /// Disposes each loaded surface's data and then deletes its file. A failed delete is
	    /// ignored, so one locked file does not stop the rest.
	    /// </summary>
	    public void DeleteTempFiles()
	    {
	        for (int i = 1; i < surfacesInputSettings.Count; i++)
	        {
	            var data = surfacesInputSettings[i].ORData;
	            string fname = data.FileName;
                data.Dispose();
                try
                {
                    System.IO.File.Delete(fname);
                }
                catch (Exception)
                {
                }
	        }
	    }

        #region MODEL-IGNORED

        /// <summary>
        /// Shows one save dialog per surface, in order. FilterIndex is 1-based, so 1 saves ORS and
        /// 2 saves CSV; a cancelled dialog skips that surface.
        /// </summary>
        public void SaveToFile()
        {
            foreach (var inputSelector in surfacesInputSettings)
            {
                IORData data = inputSelector.ORData;
                SaveFileDialog svd = new SaveFileDialog();
                svd.FileName = "OptimizationData"; // Default file name
                svd.Filter = @"Optimization result file(*.ors)|*.ors|Comma-separated values (.csv)|*.csv";
                svd.DefaultExt = ".ors"; // Default file extension
                svd.AddExtension = true;

                bool? result = svd.ShowDialog();
                if (result == true)
                {
                    switch (svd.FilterIndex)
                    {
                        case 1:
                            data.SaveAsORS(svd.FileName);
                            break;
                        case 2:
                            data.SaveAsCSV(svd.FileName);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }


        #endregion MODEL-IGNORED
	    #region HANDLERS

        /// <summary>
        /// Any input value change in any surface's selector rebuilds all surfaces, as long as the
        /// axis pair is valid.
        /// </summary>
        private void InputSelectorOnInputValueSelected(object sender, System.EventArgs eventArgs)
        {
			if(IsValidAxisSelect)
				OnRebuildSurface(true);
        }

        /// <summary>
        /// Only figure colour and size changes trigger a rebuild here; other property changes on
        /// the settings do not.
        /// </summary>
        private void OnChangeSurfaceSettings(object sender, PropertyChangedEventArgs e)
        {
            var sPar = (sender as SurfacePaprms);
            if(sPar!=null)
            {
                if (e.PropertyName == GetPropertyName(() => sPar.FigureColor)
					|| e.PropertyName == GetPropertyName(() => sPar.FigureSize))
                    OnRebuildSurface(true);
            }
        }

        /// <summary>
        /// Mirrors the parent's slider, water-level and grid flags into this model through the
        /// property setters, so their own change checks and notifications apply.
        /// </summary>
        protected virtual void ParentOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
            var vm = sender as ORVViewModel;
            if (vm == null)
                return;
            if (propertyChangedEventArgs.PropertyName == GetPropertyName(() => vm.SliderValue))
			{
                WaterLevelAltitudePosition = vm.SliderValueAsWaterLevelAltitude();
            }
			else if (propertyChangedEventArgs.PropertyName == GetPropertyName(() => vm.ShowWaterLevel))
            {
                IsWaterLevelVisible = vm.ShowWaterLevel;
            }
			else if (propertyChangedEventArgs.PropertyName == GetPropertyName(() => vm.ShowGrid))
            {
                IsWireframe = vm.ShowGrid;
            }
		}
	   #endregion HANDLERS

	}
}
