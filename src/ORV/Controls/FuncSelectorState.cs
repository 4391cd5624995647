/*
 * Holds the chart's legend visibility and a map of per-series display states keyed by series name.
 * It persists them in two ways: through ISerializable, which stores a count plus numbered Func
 * entries, and through registry helpers, which store each series under its own subkey. Each
 * SeraiaAttrState writes and reads its own fields, so this class only handles the legend flag and
 * iterates the map. Compare gives value equality, so callers can tell whether a loaded or edited
 * state differs from another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ORV.Properties;
using BrineLia;

namespace ORV.Controls
{
    [Serializable]
    public class FuncSelectorState : ISerializable
    {
        public bool IsLegendVisible { get; set; }

        /// <summary>
        /// The setter replaces the whole map and also accepts null, a case Compare handles
        /// explicitly.
        /// </summary>
        public Dictionary<string,SeraiaAttrState> FuncStates
        {
            get { return _func_states; }
            set
            {
                _func_states = value;
            }
        }

        private Dictionary<string, SeraiaAttrState> _func_states = new Dictionary<string, SeraiaAttrState>();

        public static string FilePath
        {
            get
            {
                return ProductPathInfo.ProductPathInfo.ApplicationData + @"\ORV.2D.Default";
            }
        }

        public static string RegistryPath
        {
            get
            {
                return Path.Combine( Settings.Default.RegMain, Settings.Default.RegChart2D );
            }
        }

        public static int Version = 1;

        public FuncSelectorState()
        {
            IsLegendVisible = true;
        }

        /// <summary>
        /// Reads FuncCount, then Func0 up to Func(count-1), and re-keys each entry by its own Name.
        /// If two stored entries share a name, only the later one is kept.
        /// </summary>
        public FuncSelectorState(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            IsLegendVisible = info.GetBoolean("IsLegendVisible");
            int count = info.GetInt32("FuncCount");
            for (int idx = 0; idx < count; idx++)
            {
                var state = (SeraiaAttrState)info.GetValue("Func" + idx, typeof (SeraiaAttrState));
                _func_states[state.Name] = state;
            }
        }

        /// <summary>
        /// Entries are numbered in dictionary enumeration order. The dictionary keys themselves are
        /// not written because the reading constructor rebuilds them from each state's Name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("Version", Version);
            info.AddValue("IsLegendVisible", IsLegendVisible);
            info.AddValue("FuncCount", _func_states.Values.Count);
            int idx = 0;
            foreach (var state in _func_states.Values)
            {
                info.AddValue("Func" + idx, state, typeof(SeraiaAttrState));
                idx++;
            }
        }

        /// <summary>
        /// Each series writes under path\Name, so a state is reloaded under its Name, not under the
        /// key it had in the map.
        /// </summary>
        public void SaveToRegistry(string path)
        {
            path.SaveRegistryString("Version", Version.ToString());
            path.SaveRegistryString("LegendVisible", IsLegendVisible ? "1" : "0");
            foreach (SeraiaAttrState state in _func_states.Values)
            {
                state.SaveToRegistry(path);
            }
        }

        public static FuncSelectorState LoadFromRegistry(string path)
        {
            FuncSelectorState state=new FuncSelectorState();
            // If the value is missing, this default of "1" leaves the legend visible.
            string vis = "1";
            if (path.ReadRegistryString("LegendVisible", ref vis))
                state.IsLegendVisible = vis == "1";
            string[] paths = null;
            // Each subkey found under path is treated as a series name. Entries that
            // SeraiaAttrState.LoadFromRegistry rejects with null, because Visible or Color is
            // missing or the colour won't parse, are left out of the map.
            path.ReadRegistryKeysBySubPath(ref paths);
            if (paths != null)
            {
                foreach (string sa in paths)
                {
                    SeraiaAttrState function = SeraiaAttrState.LoadFromRegistry(path, sa);
                    if (function != null)
                        state._func_states.Add(sa, function);
                }
            }
            return state;
        }

        /// <summary>
        /// Equal counts, plus every key of this map being found in the other, means both maps have
        /// the same key set. Dictionary Keys and Values enumerate in the same order, so
        /// ElementAt(i) pairs each key with its own value. The value check is the virtual Compare,
        /// so SeriaAttr entries also match on Index. Two null maps count as equal, and one null map
        /// does not.
        /// </summary>
        public bool Compare(object obj)
        {
            FuncSelectorState state = obj as FuncSelectorState;
            if (state == null)
                return false;
            if (IsLegendVisible != state.IsLegendVisible)
                return false;
            if (FuncStates != null && state.FuncStates != null)
            {
                if (FuncStates.Count != state.FuncStates.Count)
                {
                    return false;
                }
                if (FuncStates.Count > 0)
                {
                    for (int i = 0; i < FuncStates.Count; i++)
                    {
                        if(!state.FuncStates.ContainsKey(FuncStates.Keys.ElementAt(i)))
                            return false;
                        if(!FuncStates.Values.ElementAt(i).Compare(state.FuncStates[FuncStates.Keys.ElementAt(i)]))
                            return false;
                        
                    }
                }
            }
            else if(FuncStates!= null || state.FuncStates!= null)
                return false;
            return true;
        }

    }
}
