/*
 * Holds the serializable, change-notifying display settings for one surface, built on
 * SurfaceState. SurfaceType and Name are not stored: they are computed from ResultTypeData and
 * IsSurfaceAvailable. For that reason the setters of those two inputs also raise notifications for
 * the computed properties, while the computed properties' own setters only re-notify.
 * Serialization writes and reads the same string keys in GetObjectData and the serialization
 * constructor. SurfacesSettings is an observable list of these records. The converter lets a
 * boolean control select one EColoringType value given as the binding parameter.
 */
using System;
using System.Linq.Expressions;
using System.Security;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ORV.Controls
{
	[Serializable]
	public class SurfacePaprms : SurfaceState
	{
		private bool _isSurfaceAvailable;
		/// <summary>
		/// Availability changes SurfaceType and the plain/GA control visibility, so every dependent
		/// property is re-notified along with it.
		/// </summary>
		public bool IsSurfaceAvailable { get { return _isSurfaceAvailable; } set
			{
				_isSurfaceAvailable = value;
				OnPropertyChanged(() => IsSurfaceAvailable);
				OnPropertyChanged(() => SurfaceType);
				OnPropertyChanged(() => Name);
				OnPropertyChanged(() => IsPlainControlsVisible);
				OnPropertyChanged(() => IsGAControlsVisible);
			} }

		private bool _isContainsHollow;
		public bool IsContainsHollow { get { return _isContainsHollow; } set { _isContainsHollow = value; OnPropertyChanged(() => IsContainsHollow); } }
		OResultData.ResultCompleteType _resultTypeData;
		public OResultData.ResultCompleteType ResultTypeData { get { return _resultTypeData; }
			// The setter is private and only the constructor uses it, so the result type is fixed
			// for the object's lifetime.
			private set
			{
				_resultTypeData = value;
				OnPropertyChanged(() => ResultTypeData);
				OnPropertyChanged(() => SurfaceType);
				OnPropertyChanged(() => Name);
				OnPropertyChanged(() => IsPlainControlsVisible);
				OnPropertyChanged(() => IsGAControlsVisible);
			} }

		public override ESurfaceType SurfaceType { get
			{
				// ePlain requires both a non-GA result and an available surface. For example,
				// Partial with no surface, or GA with a surface, both give eGA.
				if (ResultTypeData != OResultData.ResultCompleteType.GA && IsSurfaceAvailable) return ESurfaceType.ePlain;
				else return ESurfaceType.eGA;
			} set
			{
				// The assigned value is discarded: SurfaceType is always computed, so setting it
				// only re-notifies bindings.
				OnPropertyChanged(() => SurfaceType);
			} }

		public SurfacePaprms(OResultData.ResultCompleteType resultTypeData)
		{
			ResultTypeData = resultTypeData;
		}



		/// <summary>
		/// The key strings, including "IsSurfaceAvaible", must stay identical to those written by
		/// GetObjectData or stored data will not load. Fields are assigned directly, so no change
		/// notifications fire while the object is being rebuilt.
		/// </summary>
		public SurfacePaprms(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			_resultTypeData = (OResultData.ResultCompleteType)info.GetValue("ResultTypeData", typeof(OResultData.ResultCompleteType));
			_isSurfaceAvailable = info.GetBoolean("IsSurfaceAvaible");
			_isContainsHollow = info.GetBoolean("IsContainsHollow");
			_sourceFile = info.GetString("SourceFile");
			_sourceName = info.GetString("SourceName");
		}

		/// <summary>
		/// The base class writes its data first, then the five keys read back by the serialization
		/// constructor.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ResultTypeData", ResultTypeData);
			info.AddValue("IsSurfaceAvaible", IsSurfaceAvailable);
			info.AddValue("IsContainsHollow", IsContainsHollow);
			info.AddValue("SourceFile", SourceFile);
			info.AddValue("SourceName", SourceName);
		}

		public override string Name { get
			{
				// GA and Partial each get their own caption; every other result type falls through
				// to the current-results caption.
				switch (ResultTypeData)
				{
					case OResultData.ResultCompleteType.GA:
						return Properties.Resources.GeneticAlgorithmOptimizationResults;
					case OResultData.ResultCompleteType.Partial:
						return Properties.Resources.LimitAlgorithmOptimizationResults;
					default:
						return Properties.Resources.CurrentOptimizationResults;
				}

			} set
			{
				// The assigned value is ignored; Name is always derived from ResultTypeData.
				OnPropertyChanged(() => Name);
			} }

		private string _sourceFile = "";
		public string SourceFile
		{
			get { return _sourceFile; }
			set
			{
				_sourceFile = value;
				OnPropertyChanged(() => SourceFile);
			}
		}

		private string _sourceName = "";
		public string SourceName
		{
			get { return _sourceName; }
			set
			{
				_sourceName = value;
				OnPropertyChanged(() => SourceName);
				OnPropertyChanged(() => isVisibleSource);
			}
		}

		/// <summary>
		/// True when SourceName has any non-whitespace text; the SourceName setter re-notifies it.
		/// </summary>
		public bool isVisibleSource { get { return !string.IsNullOrWhiteSpace(SourceName); } }

		public override EColoringType ColoringType { get
			{
				return _ColoringType;
			} set
			{
				// Notifies only on an actual change, and then also refreshes the three label
				// texts, which depend on the coloring type.
				if (_ColoringType != value)
				{
					_ColoringType = value;
					OnPropertyChanged(() => ColoringType);
					OnPropertyChanged(() => Label1Text);
					OnPropertyChanged(() => Label2Text);
					OnPropertyChanged(() => Label3Text);
				}
			} }

		public override Color Color1 { get
			{
				return _color1;
			} set
			{
				if(_color1!=value)
				{
					_color1 = value;
					OnPropertyChanged(() => Color1);
				}
			}
		}

		public override Color Color2 { get
			{
				return _color2;
			} set
			{
				if (_color2 != value)
				{
					_color2 = value;
					OnPropertyChanged(() => Color2);
				}
			}
		}

		public override Color Color3 { get
			{
				return _color3;
			} set
			{
				if (_color3 != value)
				{
					_color3 = value;
					OnPropertyChanged(() => Color3);
				}
			}
		}

		public override Color FigureColor { get
			{
				return _figureColor;
			} set
			{
				if (_figureColor != value)
				{
					_figureColor = value;
					OnPropertyChanged(() => FigureColor);
				}
			}
		}

		public override int FigureSize { get
			{
				return _figureSize;
			} set
			{
				if (_figureSize != value)
				{
					_figureSize = value;
					OnPropertyChanged(() => FigureSize);
				}
			}
		}

		/// <summary>
		/// Copies only the appearance fields from sstate into the backing fields, without any
		/// per-property notifications. The result type, availability, hollow flag and source fields
		/// keep their current values.
		/// </summary>
		public void updateFrom(SurfaceState sstate)
		{
			_name = sstate.Name;
			_ColoringType = sstate.ColoringType;
			_SurfaceType = sstate.SurfaceType;
			_color1 = sstate.Color1;
			_color2 = sstate.Color2;
			_color3 = sstate.Color3;
			_figureColor = sstate.FigureColor;
			_figureSize = sstate.FigureSize;

			OnPropertyChanged(() => "All");

		}

		/// <summary>
		/// An object that is not a SurfacePaprms is judged by the base comparison alone. Otherwise
		/// it must pass the base comparison and match on availability, hollow flag and result type;
		/// source file and name are not compared.
		/// </summary>
		public override bool Compare(object obj)
		{
			var settings = obj as SurfacePaprms;
			if (settings == null) return base.Compare(obj);
			if (!base.Compare(obj)) return false;

			if (IsSurfaceAvailable != settings.IsSurfaceAvailable) return false;
			if (IsContainsHollow != settings.IsContainsHollow) return false;
			if (ResultTypeData != settings.ResultTypeData) return false;

			return true;
		}

	}

	public class SurfacesSettings:System.Collections.ObjectModel.ObservableCollection<SurfacePaprms>
	{
	}

	public class BooleanToEColoringTypeValueConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Checked when the bound value equals the parameter. The value must not be null,
			// because Equals is called on it.
			return value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unchecking returns Binding.DoNothing, so only the control being checked writes its
			// parameter back to the source.
			if (value.Equals(true)) return parameter;
			return Binding.DoNothing;
		}
	}
}
