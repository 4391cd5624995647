/*
 * Stores one series' name, visibility and OxyColor, and writes them to binary serialization or to
 * a registry subkey named after the series. In serialization the colour travels as its string form
 * and is parsed back with OxyColor.Parse. The registry loader returns null for any entry that
 * lacks a value or has an unparsable colour, so callers drop partial entries. Base properties
 * raise no change notifications; SeriaAttr overrides them to add notifications.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Wpf;
using BrineLia;
using Color = OxyPlot.OxyColor;
using AMColor = System.Windows.Media.Color;

namespace ORV.Controls
{
    [Serializable]
    public class SeraiaAttrState : Notify, ISerializable
    {
        /// <summary>
        /// Protected so that SeriaAttr's overriding setters can compare and assign the backing
        /// fields directly.
        /// </summary>
        protected bool _visible;
        protected Color _color;
        public string Name { get; set; }

        public virtual bool IsVisible
        {
            get { return _visible; }
            set
            {
                _visible = value;
            }
        }

        public virtual Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
            }
        }

        public static int Version = 1;

        /// <summary>
        /// New states start hidden with OxyColors.Automatic, so OxyPlot picks the colour until one
        /// is set.
        /// </summary>
        public SeraiaAttrState()
        {
            _visible = false;
            _color = OxyColors.Automatic;
            Name = "";
        }

        /// <summary>
        /// The source is read through its virtual properties, so copying a SeriaAttr gives its
        /// current values but not its Index.
        /// </summary>
        public SeraiaAttrState(SeraiaAttrState from)
        {
            _visible = from.IsVisible;
            _color = from.Color;
            Name = from.Name;
        }

        public SeraiaAttrState(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            _visible = info.GetBoolean("IsVisible");
            _color = Color.Parse(info.GetString("Color"));
            Name = info.GetString("Name");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("Version", Version);
            info.AddValue("IsVisible", IsVisible);
            info.AddValue("Color", Color.ToString());
            info.AddValue("Name", Name);
        }

        public void SaveToRegistry(string path)
        {
            path=Path.Combine(path, Name);

            path.SaveRegistryString("Visible", IsVisible ? "1" : "0");
            path.SaveRegistryString("Color", Color.ToString());
        }

        public static SeraiaAttrState LoadFromRegistry(string path, string name)
        {
            SeraiaAttrState seraia=new SeraiaAttrState();
            seraia.Name = name;
            string valstr = "";
            path=Path.Combine(path, name);
            // Both values must be present. A missing Visible or Color, or a Color that throws on
            // parsing, returns null instead of a half-filled state.
            if (path.ReadRegistryString("Visible", ref valstr))
                seraia.IsVisible = valstr == "1";
            else
                return null;
            if (path.ReadRegistryString("Color", ref valstr))
            {
                try
                {
                    seraia.Color = Color.Parse(valstr);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
                return null;
            return seraia;
        }

        public virtual bool Compare(object obj)
        {
            SeraiaAttrState state = obj as SeraiaAttrState;
            if (state == null)
                return false;
            if (Name != state.Name)
                return false;
            if (IsVisible != state.IsVisible)
                return false;
            // Colours are compared through their packed ToUint form, which covers alpha and RGB
            // together.
            if (Color.ToUint() != state.Color.ToUint())
                return false;
            return true;
        }
    }
}
