/*
 * Connects a WPF element's mouse events to a TransformMatrix and raises TransformChanged after
 * each change the matrix receives. A left press captures the mouse and starts a drag in the
 * matrix. Moves while captured pass viewport-relative positions to it, and release ends the drag
 * and raises OnMouseLeftUp. A left double-click ends any drag the same way and then raises
 * OnLMouseDoubleClick. Wheel deltas go to the matrix's zoom. Nothing reacts unless Enabled is set
 * and MainViewport holds a ProjectionCamera.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using WPFChart3D;

namespace ORV.Chart3D
{
    class Trackball
    {
        FrameworkElement _element;
        TransformMatrix _transform = new TransformMatrix();
        public Trackball()
        {
        }
       
        /// <summary>
        /// Does not detach from an earlier element. Detach must be given the same element to remove
        /// these handlers.
        /// </summary>
        public void Attach(FrameworkElement element)
        {
            _element = element;
            element.MouseMove += MouseMoveHandler;
            element.MouseLeftButtonDown += MouseDownHandler;
            element.MouseLeftButtonUp += MouseUpHandler;
            element.MouseRightButtonDown += MouseRDownHandler;
            element.MouseWheel += OnMouseWheel;
        }

        public void Detach(FrameworkElement element)
        {
            element.MouseMove -= MouseMoveHandler;
            element.MouseLeftButtonDown -= MouseDownHandler;
            element.MouseLeftButtonUp -= MouseUpHandler;
            element.MouseRightButtonDown -= MouseRDownHandler;
            element.MouseWheel -= OnMouseWheel;
            _element = null;
        }

        public event EventHandler OnMouseLeftUp;

        public event MouseButtonEventHandler OnLMouseDoubleClick;

        /// <summary>
        /// Raised after captured mouse moves and after wheel zoom, but not on button down or up.
        /// </summary>
        public event EventHandler TransformChanged;

        protected void NotifyOnLMouseDoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            var handler = OnLMouseDoubleClick;
            if (handler != null) handler(this, mouseButtonEventArgs);
        }

        protected void NotifyOnMouseLeftUp()
        {
            var handler = OnMouseLeftUp;
            if (handler != null) handler(this, new EventArgs());
        }

        protected void OnTransformChanged()
        {
            var handler = TransformChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        public TransformMatrix Transform { get { return _transform; } }

        private Viewport3D _vp;
        public Viewport3D MainViewport 
        { 
            get { return _vp; }
            // The camera is cached only when a different viewport is assigned, so replacing the
            // camera on the same viewport is not picked up. The direct cast throws if the
            // viewport's camera is not a ProjectionCamera.
            set
            {
                if (_vp != value)
                {
                    _vp = value;
                    _camera = (ProjectionCamera)_vp?.Camera;
                }
            }
        }

        private bool _enabled;
        public bool Enabled
        {
            // Reports true only when it was switched on and a viewport and its ProjectionCamera
            // are both present.
            get { return _enabled && _vp != null && _camera != null; }
            set { _enabled = value; }
        }

        ProjectionCamera _camera;
        bool is_mouseCaptured;

        /// <summary>
        /// Reflects whether mouse capture succeeded, not the raw button state. If CaptureMouse
        /// returns false, moves are ignored.
        /// </summary>
        public bool isLMouseDown { get { return is_mouseCaptured; } }

        void MouseMoveHandler(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!Enabled)
                return;
            if (!is_mouseCaptured)
                return;
            var mPos = e.GetPosition(MainViewport);
            _transform.OnMouseMove(mPos, MainViewport);
            OnTransformChanged();           
        }

        void MouseRDownHandler(object sender, MouseButtonEventArgs e)
        {
        }

        void MouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (!Enabled)
                return;
            // The second press of a double click ends the current drag instead of starting a new
            // one.
            if (e.ClickCount > 1)
            {
                MouseDoubleClickHandler(sender, e);
                return;
            }
            if (_element != null)
                is_mouseCaptured = _element.CaptureMouse();
            var mPos = e.GetPosition(MainViewport);
            _transform.OnLBtnDown(mPos);
        }

        void MouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // OnMouseLeftUp and the matrix's button-up call happen on every release while enabled,
            // even without a drag in progress.
            if (!Enabled)
                return;
            if (_element != null && is_mouseCaptured)
                _element.ReleaseMouseCapture();
            is_mouseCaptured = false;
            NotifyOnMouseLeftUp();
            _transform.OnLBtnUp();
        }

        void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Enabled)
                return;
            _transform.OnZoom(e.Delta);
            OnTransformChanged();
        }

        void MouseDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            if (!Enabled)
                return;

            if (_element != null && is_mouseCaptured)
                _element.ReleaseMouseCapture();
            is_mouseCaptured = false;            
            NotifyOnMouseLeftUp();
            _transform.OnLBtnUp();
            NotifyOnLMouseDoubleClick(sender, e);
        }
    }
}
