/*
 * Holds the display settings of one 3D chart surface and lets them round-trip through .NET's
 * ISerializable mechanism. The settings are a name, a surface type, a coloring mode, three
 * coloring colors, a figure color and a figure size. ColorSerializable writes a WPF Color as four
 * separate byte entries, and SurfaceState stores one such wrapper per color in its own serialized
 * data. A SurfaceState can be built empty, copied from a SurfacePaprms object or rebuilt from
 * serialization info, and Compare checks two states field by field.
 */
using OxyPlot;
using OxyPlot.Wpf;
using BrineLia;
using System;
using System.Windows;
using System.Windows.Media;
using ORV.Properties;
using System.Runtime.Serialization;
#pragma warning disable EI0011 // Error Severity ERROR(check code)

namespace ORV.Controls
{
    /// <summary>
    /// Serializes a Color as four channel bytes stored under the keys "R", "G", "B" and "A", so
    /// SurfaceState can store each color as a nested object.
    /// </summary>
    [Serializable]
    public class ColorSerializable : ISerializable
    {
        public Color color { get; set; }
        public ColorSerializable(Color c)
        {
            this.color = c;
        }

        #region ISerializable Members
        public ColorSerializable(SerializationInfo info, StreamingContext context)
        {
            byte r = info.GetByte("R");
            byte g = info.GetByte("G");
            byte b = info.GetByte("B");
            byte a = info.GetByte("A");
            // Color.FromArgb takes alpha first, so the channels read above are reordered here; for
            // example R=255, G=0, B=0, A=128 yields a half-transparent red.
            color = Color.FromArgb(a, r, g, b);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("R", color.R);
            info.AddValue("G", color.G);
            info.AddValue("B", color.B);
            info.AddValue("A", color.A);
        }
        #endregion
    }

    [Serializable]
    public class SurfaceState : Notify, ISerializable
    {
        /// <summary>
        /// Every GetObjectData call writes this as the "Version" entry, and because it is static,
        /// all instances share the same value.
        /// </summary>
        public static int Version = 1;
        protected string _name;
        protected EColoringType _ColoringType;
        protected ESurfaceType _SurfaceType;
        protected Color _color1;
        protected Color _color2;
        protected Color _color3;
        protected Color _figureColor;
        protected int _figureSize;

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Neither constructor copies Functions and it is not part of the serialized data, so it
        /// stays null unless it is set directly; Compare still takes it into account.
        /// </summary>
        public string[] Functions { get; set; }

        public virtual ESurfaceType SurfaceType
        {
            get { return _SurfaceType; }
            set { _SurfaceType = value; }
        }
        /// <summary>
        /// Exactly one of this and IsGAControlsVisible is true, depending on whether SurfaceType is
        /// ePlain.
        /// </summary>
        public bool IsPlainControlsVisible 
        {
            get
            {
                return SurfaceType == ESurfaceType.ePlain;
            }
        }
        public bool IsGAControlsVisible
        {
            get
            {
                return !IsPlainControlsVisible;
            }
        }
        public virtual EColoringType ColoringType
        {
            get { return _ColoringType; }
            set
            {
                _ColoringType = value;
            }
        }
        public virtual Color Color1 { get => _color1; set => _color1 = value; }
        public virtual Color Color2 { get => _color2; set => _color2 = value; }
        public virtual Color Color3 { get => _color3; set => _color3 = value; }
        /// <summary>
        /// These are the labels for the three color settings: eDeep coloring names them as minimum,
        /// medium and maximum values, and every other coloring type names them as smooth,
        /// transitional and peak areas.
        /// </summary>
        public string Label1Text { get => _ColoringType != EColoringType.eDeep ? "Smooth area:" : "Min. Value:"; }
        public string Label2Text { get => _ColoringType != EColoringType.eDeep ? "Transitional area:" : "Medium Value:"; }
        public string Label3Text { get => _ColoringType != EColoringType.eDeep ? "Peak area:" : "Max. Value:"; }
        public virtual Color FigureColor { get => _figureColor; set => _figureColor = value; }
        public virtual int FigureSize { get => _figureSize; set => _figureSize = value; }

        public SurfaceState()
        {
            Name = "";
            SurfaceType = ESurfaceType.ePlain;
            ColoringType = EColoringType.eDeep;
            // new Color() has all four channels at zero, which is fully transparent black.
            Color1 = new Color();
            Color2 = new Color();
            Color3 = new Color();
            FigureColor = new Color();
            FigureSize = 0;
        }

        public SurfaceState(SurfacePaprms surfacesSetting)
        {
            Name = (string)surfacesSetting.Name.Clone();
            SurfaceType = surfacesSetting.SurfaceType;
            ColoringType = surfacesSetting.ColoringType;
            Color1 = surfacesSetting.Color1;
            Color2 = surfacesSetting.Color2;
            Color3 = surfacesSetting.Color3;
            FigureColor = surfacesSetting.FigureColor;
            FigureSize = surfacesSetting.FigureSize;
        }

        #region ISerializable

        /// <summary>
        /// Reads by key the entries that GetObjectData writes, and SerializationInfo throws on a
        /// missing key, so the key names here and in GetObjectData must stay in step.
        /// </summary>
        public SurfaceState(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }

            this.Name = info.GetString("Name");
            this.SurfaceType = (ESurfaceType)info.GetValue("SurfaceType", typeof(ESurfaceType));
            this.ColoringType = (EColoringType)info.GetValue("ColoringType", typeof(EColoringType));
            this.Color1 = ((ColorSerializable)info.GetValue("Color1", typeof(ColorSerializable))).color;
            this.Color2 = ((ColorSerializable)info.GetValue("Color2", typeof(ColorSerializable))).color;
            this.Color3 = ((ColorSerializable)info.GetValue("Color3", typeof(ColorSerializable))).color;
            this.FigureColor = ((ColorSerializable)info.GetValue("FigureColor", typeof(ColorSerializable))).color;
            this.FigureSize = info.GetInt32("FigureSize");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }

            info.AddValue("Version", Version);
            info.AddValue("Name", Name);
            info.AddValue("SurfaceType", SurfaceType);
            info.AddValue("ColoringType", ColoringType);
            // Each color is wrapped in a new ColorSerializable, and the deserializing constructor
            // unwraps it again through its color property.
            info.AddValue("Color1", new ColorSerializable(Color1));
            info.AddValue("Color2", new ColorSerializable(Color2));
            info.AddValue("Color3", new ColorSerializable(Color3));
            info.AddValue("FigureColor", new ColorSerializable(FigureColor));
            info.AddValue("FigureSize", FigureSize);
        }
        #endregion
        /// <summary>
        /// Returns false for null or for anything that is not a SurfaceState. Two Functions arrays
        /// match when both are null, or when they have the same length and equal strings at each
        /// index; for example ["a","b"] matches ["a","b"], but ["a"] does not match null. Colors
        /// are compared with Color's equality operator.
        /// </summary>
        public virtual bool Compare(object obj)
        {
            var o = obj as SurfaceState;
            if (o == null)
                return false;

            if (Name != o.Name) return false;

            if (Functions != null && o.Functions != null)
            {
                if (Functions.Length != o.Functions.Length)
                    return false;
                for (int i = 0; i < Functions.Length; i++)
                {
                    if (Functions[i] != o.Functions[i])
                        return false;
                }
            }
            else if (Functions == null && o.Functions != null) return false;
            else if (Functions != null && o.Functions == null) return false;

            if (SurfaceType != o.SurfaceType) return false;
            if (ColoringType != o.ColoringType) return false;
            if (Color1 != o.Color1) return false;
            if (Color2 != o.Color2) return false;
            if (Color3 != o.Color3) return false;
            if (FigureColor != o.FigureColor) return false;
            if (FigureSize != o.FigureSize) return false;

            return true;
        }
    }
}
