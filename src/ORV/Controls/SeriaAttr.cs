/*
 * Adds a position index and property-change notification to a series state, so a bound view
 * refreshes when visibility or colour changes. Update copies a saved SeraiaAttrState into this
 * live object only when the names match.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Wpf;
using BrineLia;
using Color = OxyPlot.OxyColor;
using AMColor = System.Windows.Media.Color;

namespace ORV.Controls
{
    public class SeriaAttr : SeraiaAttrState
    {
        private int _myIndex;
        
        public SeriaAttr(int indx, string funcName)
        {
            _visible = false;
            _color = OxyColors.Automatic;
            _myIndex = indx;
            Name = funcName;
        }

        /// <summary>
        /// The name match is case-sensitive. A state for another series is ignored, so callers can
        /// pass every saved state to every attribute.
        /// </summary>
        public void Update(SeraiaAttrState state)
        {
            if (Name.Equals(state.Name))
            {
                this.IsVisible = state.IsVisible;
                this.Color = state.Color;
            }
        }

        public override bool IsVisible
        {
            get { return _visible; }
            set
            {
                // Notification is raised only on a real change, so restoring an identical state
                // through Update raises no events.
                if (value != _visible)
                {
                    _visible = value;
                    OnPropertyChanged(() => IsVisible);
                }
            }
        }

        public override Color Color
        {
            get { return _color; }
            set
            {
                if (value != _color)
                {
                    _color = value;
                    OnPropertyChanged(() => Color);
                }
            }
        }

        public int Index
        {
            get
            {
                return _myIndex;
            }
            set
            {
                _myIndex = value;
            }
        }

        /// <summary>
        /// Besides the base checks, the other object must also be a SeriaAttr with the same Index.
        /// A plain SeraiaAttrState with equal fields therefore compares unequal.
        /// </summary>
        public override bool Compare(object obj)
        {
            if (!base.Compare(obj))
                return false;
            SeriaAttr attr = obj as SeriaAttr;
            if (attr == null)
                return false;
            if (Index != attr.Index)
                return false;
            return true;
        }
    }
}
