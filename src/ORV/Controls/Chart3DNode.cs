/*
 * Holds the saved settings of the 3D chart. Chart3DState keeps the axis and row selections, the
 * display flags and a list of SurfaceNodeParams, and each SurfaceNodeParams holds a surface state,
 * its input states and a results file name. Both classes serialize themselves through
 * ISerializable with named entries, and the deserializing constructors read back the names that
 * GetObjectData writes. Compare checks every listed field, while CompareFromMessage checks a
 * narrower set, so two states can match for one and differ for the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using BrineLia;

namespace ORV.Controls
{
	[Serializable]
	public class SurfaceNodeParams : ISerializable
	{
		/// <summary>
		/// Written to the stream as "Version" but not read back by the deserializing constructor.
		/// </summary>
		public static int Version = 1;
		public SurfaceState Surface { get; set; }
		public List<OResultData.InputInfoState> Inputs { get; set; }
		public string ORSFileName { get; set; }

		/// <summary>
		/// A new instance starts with an empty surface state, no inputs and an empty file name
		/// rather than nulls.
		/// </summary>
		public SurfaceNodeParams()
		{
			Surface = new SurfaceState();
			Inputs = new List<OResultData.InputInfoState>();
			ORSFileName = "";
		}

		#region Сохранение состояния
		/// <summary>
		/// Used by the formatter on deserialization; a name missing from the stream makes
		/// SerializationInfo throw SerializationException, so renaming a key in GetObjectData
		/// breaks data saved earlier.
		/// </summary>
		public SurfaceNodeParams(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			Surface = (SurfaceState)info.GetValue("Surface", typeof(SurfaceState));
			Inputs = (List<OResultData.InputInfoState>)info.GetValue("Inputs", typeof(List<OResultData.InputInfoState>));
			ORSFileName = info.GetString("ORSFileName");
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			info.AddValue("Version", Version);
			info.AddValue("Surface", Surface);
			info.AddValue("Inputs", Inputs);
			info.AddValue("ORSFileName", ORSFileName);
		}

		/// <summary>Сравнение параметров для сбора сообщения на сохранении</summary>
		/// <param name="obj">Сравниваемый объект (переданный)</param>
		public bool Compare(object obj)
		{
			// Null or a different type gives false; after that the file name, the surface and the
			// inputs must all match, inputs pairwise by position, so the same inputs in another
			// order count as different.
			var newMail = obj as SurfaceNodeParams;
			if (newMail == null) return false;

			if (ORSFileName != newMail.ORSFileName) return false;

			// Two null members count as equal, while one null against a value does not; Inputs
			// follows the same rule.
			if (Surface != null && newMail.Surface != null)
			{
				if (!Surface.Compare(newMail.Surface)) return false;
			}
			else if (Surface != null || newMail.Surface != null)
				return false;

			if (Inputs != null && newMail.Inputs != null)
			{
				if (Inputs.Count != newMail.Inputs.Count) return false;
				for (int i = 0; i < Inputs.Count; i++)
				{
					if (!Inputs[i].Compare(newMail.Inputs[i])) return false;
				}
			}
			else if (Inputs != null || newMail.Inputs != null)
				return false;

			return true;
		}

		/// <summary>Сравнение параметров для сбора сообщения</summary>
		/// <param name="obj">Сравниваемый объект (переданный)</param>
		public bool CompareFromMessage(object obj)
		{
			// Only the inputs are checked here; the file name and surface state are ignored.
			var newMail = obj as SurfaceNodeParams;
			if (newMail == null) return false;

			if (Inputs != null && newMail.Inputs != null)
			{
				if (Inputs.Count != newMail.Inputs.Count) return false;
				for (int i = 0; i < Inputs.Count; i++)
				{
					if (!Inputs[i].Compare(newMail.Inputs[i])) return false;
				}
			}
			else if (Inputs != null || newMail.Inputs != null)
				return false;

			return true;
		}
		#endregion
	}

	/// <summary>
	/// Top-level chart state; scalar settings are stored under their own names, and the surface
	/// list is stored under indexed names plus a count.
	/// </summary>
	[Serializable]
	public class Chart3DState : ISerializable
	{
		public static int Version = 1;

		/// <summary>Выбранный ряд в оре</summary>
		public int SelectedFuncIndex { get; set; }

		public int SelectedXAxis { get; set; }
		public int SelectedYAxis { get; set; }

		/// <summary>Название выбранного входа по которому выводится График по оси X</summary>
		public string SelectedInputNamesXAxis { get; set; }

		/// <summary>Название выбранного входа по которому выводится График по оси Y</summary>
		public string SelectedInputNamesYAxis { get; set; }

		#region *** ГРАФИК ***

		public List<SurfaceNodeParams> Surfaces { get; set; }
		public bool ShowWaterLevel { get; set; }
		public int WaterLevelPosition { get; set; }
		public bool ShowGrid { get; set; }
		#endregion
				
		public Chart3DState()
		{
			// Selection indices start at -1, a value no list index can take.
			SelectedFuncIndex = -1;

			SelectedXAxis = -1;
			SelectedYAxis = -1;

			Surfaces = new List<SurfaceNodeParams>();

			ShowWaterLevel = false;
			WaterLevelPosition = 500;
			ShowGrid = false;
		}

		#region Сохранение состояния
		public Chart3DState(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			SelectedFuncIndex = info.GetInt32("SelectedFuncIndex");

			SelectedXAxis = info.GetInt32("SelectedXAxis");
			SelectedYAxis = info.GetInt32("SelectedYAxis");
			SelectedInputNamesXAxis = info.GetString("SelectedInputNamesXAxis");
			SelectedInputNamesYAxis = info.GetString("SelectedInputNamesYAxis");

			ShowWaterLevel = info.GetBoolean("ShowWaterLevel");
			WaterLevelPosition = info.GetInt32("WaterLevelPosition");
			ShowGrid = info.GetBoolean("ShowGrid");

			// Surfaces are stored as separate entries named by position; with SurfaceCount 2 the
			// entries Surface0 and Surface1 are read in that order.
			int surfaceCount = info.GetInt32("SurfaceCount");
			Surfaces = new List<SurfaceNodeParams>(surfaceCount);
			for (int i = 0; i < surfaceCount; i++)
			{
				SurfaceNodeParams surfaceState = (SurfaceNodeParams)info.GetValue("Surface" + i, typeof(SurfaceNodeParams));
				Surfaces.Add(surfaceState);
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			info.AddValue("Version", Version);
			info.AddValue("SelectedFuncIndex", SelectedFuncIndex);
			info.AddValue("SelectedXAxis", SelectedXAxis);
			info.AddValue("SelectedYAxis", SelectedYAxis);
			info.AddValue("SelectedInputNamesXAxis", SelectedInputNamesXAxis);
			info.AddValue("SelectedInputNamesYAxis", SelectedInputNamesYAxis);

			info.AddValue("ShowWaterLevel", ShowWaterLevel);
			info.AddValue("WaterLevelPosition", WaterLevelPosition);
			info.AddValue("ShowGrid", ShowGrid);

			// SurfaceCount is written after the loop so it equals the number of Surface entries
			// just added, which the deserializing constructor relies on.
			int i = 0;
			foreach (var obj in Surfaces)
			{
				info.AddValue("Surface" + i, obj);
				i++;
			}
			info.AddValue("SurfaceCount", i);
		}

		/// <summary>Сравнение параметров для сбора сообщения на сохранении</summary>
		/// <param name="obj">Сравниваемый объект (переданный)</param>
		public bool Compare(object obj)
		{
			var mail = obj as Chart3DState;
			if (mail == null) return false;

			// Unlike CompareFromMessage, the selected row index is also part of the match.
			if (SelectedFuncIndex != mail.SelectedFuncIndex) return false;

			if (SelectedXAxis != mail.SelectedXAxis) return false;
			if (SelectedYAxis != mail.SelectedYAxis) return false;
			if (SelectedInputNamesXAxis != mail.SelectedInputNamesXAxis) return false;
			if (SelectedInputNamesYAxis != mail.SelectedInputNamesYAxis) return false;

			if (Surfaces != null && mail.Surfaces != null)
			{
				if (Surfaces.Count != mail.Surfaces.Count) return false;
				for (int i = 0; i < Surfaces.Count; i++)
				{
					// Each surface is compared with its full Compare, including its file name and
					// surface state.
					if (!Surfaces[i].Compare(mail.Surfaces[i])) return false;
				}
			}
			else if (Surfaces != null || mail.Surfaces != null)
				return false;

			if (ShowWaterLevel != mail.ShowWaterLevel) return false;
			if (WaterLevelPosition != mail.WaterLevelPosition) return false;
			if (ShowGrid != mail.ShowGrid) return false;
			return true;
		}

		/// <summary>Сравнение параметров для сбора сообщения</summary>
		/// <param name="obj">Сравниваемый объект (переданный)</param>
		public bool CompareFromMessage(object obj)
		{
			// Null or a different type gives false; the row index and the display flags are not
			// checked.
			var mail = obj as Chart3DState;
			if (mail == null) return false;

			if (SelectedXAxis != mail.SelectedXAxis) return false;
			if (SelectedYAxis != mail.SelectedYAxis) return false;
			if (SelectedInputNamesXAxis != mail.SelectedInputNamesXAxis) return false;
			if (SelectedInputNamesYAxis != mail.SelectedInputNamesYAxis) return false;

			if (Surfaces != null && mail.Surfaces != null)
			{
				if (Surfaces.Count != mail.Surfaces.Count) return false;
				for (int i = 0; i < Surfaces.Count; i++)
				{
					// Surfaces are compared only through their inputs here.
					if (!Surfaces[i].CompareFromMessage(mail.Surfaces[i])) return false;
				}
			}
			else if (Surfaces != null || mail.Surfaces != null)
				return false;

			return true;
		}
		#endregion
	}
}
