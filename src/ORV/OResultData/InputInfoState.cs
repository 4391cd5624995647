/*
 * Holds two selection indexes, both starting at -1, and serializes them through ISerializable as
 * named entries, with a value comparison in Compare.
 */
using System;
using System.Runtime.Serialization;

namespace ORV.OResultData
{
    [Serializable]
    public class InputInfoState : ISerializable
    {
        /// <summary>
        /// Written to the stream as "Version", but the deserializing constructor never reads it.
        /// </summary>
        public static int Version = 1;

        public int MyIndex { get; set; }
        public int SelectedComboIndex { get; set; }

        public InputInfoState()
        {
            MyIndex = -1;
            SelectedComboIndex = -1;
        }

        /// <summary>
        /// Reads entries by the names GetObjectData writes. Renaming a key on either side makes
        /// GetInt32 throw when loading data stored under the old name.
        /// </summary>
        public InputInfoState(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            MyIndex = info.GetInt32("MyIndex");
            SelectedComboIndex = info.GetInt32("SelectedComboIndex");
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("Version", InputInfoState.Version);
            info.AddValue("MyIndex", MyIndex);
            info.AddValue("SelectedComboIndex", SelectedComboIndex);
        }

        /// <summary>
        /// Compares both indexes by value and returns false for null or a non-InputInfoState.
        /// Equals and GetHashCode are not affected.
        /// </summary>
        public bool Compare(object obj)
        {
            var state = obj as InputInfoState;
            if (state == null) return false;

            if (MyIndex != state.MyIndex) return false;
            if (SelectedComboIndex != state.SelectedComboIndex) return false;
            return true;
        }
    }
}
