/*
 * Stores the view settings of a 2D chart and writes them to and reads them from .NET binary
 * serialization under a version number. The two nested selector states and the scalar selections
 * travel as named entries. The deserializing constructor fills any field that older data lacks
 * with a default. Compare checks every field it covers, while CompareFromMessage checks only a
 * subset, so a state that arrives in a message can match even when its function choices and
 * appearance differ.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Runtime.Serialization;
using OxyPlot;
using OxyPlot.Wpf;

namespace ORV.Controls
{
    /// <summary>
    /// The constructor that takes SerializationInfo and GetObjectData must use the same entry
    /// names, because reading an entry that was never written throws a SerializationException.
    /// </summary>
    [Serializable]
    public class Chart2DState : ISerializable
    {
        public FuncSelectorState FuncSelectorState { get; set; }
        public InputSelectorState InputSelectorState { get; set; }

        public int SelectedAxisX { get; set; }
        public int SelectedFunction { get; set; }
        public int SelectedInput { get; set; } // idx selected input for Functions axis Y

        public OxyColor GradientColorFrom { get; set; }
        public OxyColor GradientColorTo { get; set; }

        public int RegViewType { get; set; }
        public bool IsSmooth { get; set; }

        // Разделение функций
        public int SingleFuncCountView { get; set; }
        public int SingleFuncDiapasonIndexStart { get; set; }
        public int SingleFuncDiapasonIndexStop { get; set; }

        /// <summary>
        /// Object initialization constructor.
        /// </summary>
        public Chart2DState()
        {
            // Both nested states are created here, so code that uses a freshly built instance can
            // call Compare on them without a null check.
            FuncSelectorState = new FuncSelectorState();
            InputSelectorState = new InputSelectorState();
            // SelectedAxisX starts at -1, not 0. Every other int starts at 0 and both colors start
            // as the default OxyColor.
            SelectedAxisX = -1;
        }

        // Сериализация
        public Chart2DState(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info paramenter is NULL");

            // "Version" is read first because it decides which later entries exist in the stream.
            int _ver = info.GetInt32("Version");

            FuncSelectorState = (FuncSelectorState)info.GetValue("FuncSelectorState", typeof(FuncSelectorState));
            InputSelectorState = (InputSelectorState)info.GetValue("InputSelectorState", typeof(InputSelectorState));

            // Only version 3 and later writes every field. Anything older takes the else branch.
            if (_ver > 2)
            {
                SelectedAxisX = info.GetInt32("SelectedAxisX");
                SelectedFunction = info.GetInt32("SelectedFunction");
                SelectedInput = info.GetInt32("SelectedInput");
                GradientColorFrom = OxyColor.FromUInt32(info.GetUInt32("GradientColorFrom"));
                GradientColorTo = OxyColor.FromUInt32(info.GetUInt32("GradientColorTo"));
                RegViewType = info.GetInt32("RegViewType");

                // IsSmooth is read only here, so data older than version 3 leaves it false.
                IsSmooth = info.GetBoolean("IsSmooth");
            }
            else
            {
                // These defaults match what version 1 and version 2 data cannot supply: blue to
                // red gradient, first function, first input.
                SelectedFunction = 0;
                SelectedInput = 0;
                GradientColorFrom = Colors.Blue.ToOxyColor();
                GradientColorTo = Colors.Red.ToOxyColor();
                RegViewType = 0;
                // Version 2 stored SelectedAxisX as its own entry. Version 1 kept it only inside
                // InputSelectorState, so it is copied from AxisX there.
                if (_ver > 1)
                    SelectedAxisX = info.GetInt32("SelectedAxisX");
                else
                    SelectedAxisX = InputSelectorState.AxisX;
            }
        }

        /// <summary>
        /// Serialization
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info paramenter is NULL");

            // The static Version is written, currently 3, so a reader of this data takes the full
            // branch of the constructor.
            info.AddValue("Version", Version);
            info.AddValue("FuncSelectorState", FuncSelectorState);
            info.AddValue("InputSelectorState", InputSelectorState);
            info.AddValue("SelectedAxisX", SelectedAxisX);
            info.AddValue("SelectedFunction", SelectedFunction);
            info.AddValue("SelectedInput", SelectedInput);
            // Colors are stored as packed uint values through ToUint and rebuilt with
            // OxyColor.FromUInt32 when read.
            info.AddValue("GradientColorFrom", GradientColorFrom.ToUint());
            info.AddValue("GradientColorTo", GradientColorTo.ToUint());
            info.AddValue("RegViewType", RegViewType);
            info.AddValue("IsSmooth", IsSmooth);
        }

        /// <summary>
        /// compare this with obj
        /// </summary>
        public bool Compare(object obj)
        {
            // Any object that is not a Chart2DState, null included, compares unequal.
            Chart2DState state = obj as Chart2DState;
            if (state == null)
                return false;

            // обычное сравнение
            if (!FuncSelectorState.Compare(state.FuncSelectorState))
                return false;
            if (!InputSelectorState.Compare(state.InputSelectorState))
                return false;
            if (SelectedAxisX != state.SelectedAxisX)
                return false;
            if (SelectedFunction != state.SelectedFunction)
                return false;
            if (SelectedInput != state.SelectedInput)
                return false;
            // Colors are compared as packed uint values, so two colors are equal only if all their
            // channels match.
            if (GradientColorFrom.ToUint() != state.GradientColorFrom.ToUint())
                return false;
            if (GradientColorTo.ToUint() != state.GradientColorTo.ToUint())
                return false;
            if (RegViewType != state.RegViewType)
                return false;
            if (IsSmooth != state.IsSmooth)
                return false;

            return true;
        }

        /// <summary>
        /// compare this with obj (from MessageApi)
        /// </summary>
        public bool CompareFromMessage(object obj)
        {
            // Unlike Compare, this skips FuncSelectorState, SelectedFunction, both gradient colors
            // and IsSmooth. It compares only the input selection, the X axis and RegViewType.
            Chart2DState state = obj as Chart2DState;
            if (state == null)
                return false;

            // сравнение с сообщением:
            // не сравниваем Functs и тип графика
            if (!InputSelectorState.Compare(state.InputSelectorState))
                return false;
            if (SelectedAxisX != state.SelectedAxisX)
                return false;
            if (SelectedInput != state.SelectedInput)
                return false;
            if (RegViewType != state.RegViewType)
                return false;

            return true;
        }

        #region Versioning
        /// <summary>
        /// Serialization version number
        /// </summary>
        public static int Version = 3;
        #endregion
    }
}
