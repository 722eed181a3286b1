namespace FactoryIO.Scripting
{
    /// <summary>
    /// The script console's "camera": the settings config.cfg keeps are public; the camera model switch, follow, the
    /// on-screen navigation steps, the defaults and the screenshot used by the toolbar, menus and windows are
    /// internal.
    /// </summary>
    public class CameraProxy
    {
        private readonly CameraManager _cameraManager;

        internal CameraProxy(CameraManager cameraManager)
        {
            _cameraManager = cameraManager;
        }

        public float fov
        {
            get { return _cameraManager.FOV; }
            set { _cameraManager.FOV = value; }
        }

        public float move_sensitivity
        {
            get { return _cameraManager.MoveSensitivity; }
            set { _cameraManager.MoveSensitivity = value; }
        }

        public float look_sensitivity
        {
            get { return _cameraManager.LookSensitivity; }
            set { _cameraManager.LookSensitivity = value; }
        }

        public bool look_invert_x
        {
            get { return _cameraManager.InvertedX; }
            set { _cameraManager.InvertedX = value; }
        }

        public bool look_invert_y
        {
            get { return _cameraManager.InvertedY; }
            set { _cameraManager.InvertedY = value; }
        }

        public bool auto_focus
        {
            get { return _cameraManager.AutoFocus; }
            set { _cameraManager.AutoFocus = value; }
        }

        public bool lock_mouse_on_rotation
        {
            get { return _cameraManager.LockMouseOnRotation; }
            set { _cameraManager.LockMouseOnRotation = value; }
        }

        public bool restrict_to_environment
        {
            get { return _cameraManager.RestrictToEnvironment; }
            set { _cameraManager.RestrictToEnvironment = value; }
        }

        public float vertical_obliqueness
        {
            get { return _cameraManager.CameraVerticalObliqueness; }
            set { _cameraManager.CameraVerticalObliqueness = value; }
        }

        public bool use_planar_drag
        {
            get { return _cameraManager.UsePlanarDrag; }
            set { _cameraManager.UsePlanarDrag = value; }
        }

        /// <summary>
        /// 0 is the orbit camera, 1 the fly camera and 2 the walking (FPS) camera, in the order of CameraType.
        /// </summary>
        internal int current_camera_model
        {
            get
            {
                CameraModel model = _cameraManager.CurrentCameraModel;
                if (model == _cameraManager.flyCamera)
                {
                    return (int)CameraType.FlyCamera;
                }
                if (model == _cameraManager.fpsCamera)
                {
                    return (int)CameraType.FPSCamera;
                }
                return (int)CameraType.OrbitCamera;
            }
            set
            {
                switch ((CameraType)value)
                {
                    case CameraType.OrbitCamera:
                        _cameraManager.SetOrbitCamera();
                        break;
                    case CameraType.FlyCamera:
                        _cameraManager.SetFlyCamera();
                        break;
                    case CameraType.FPSCamera:
                        _cameraManager.SetFPSCamera();
                        break;
                }
            }
        }

        internal bool waiting_to_follow
        {
            get { return _cameraManager.WaitingToFollow; }
            set { _cameraManager.WaitingToFollow = value; }
        }

        internal bool following
        {
            get { return _cameraManager.Following; }
        }

        internal void cancel_follow()
        {
            _cameraManager.CurrentCameraModel.CancelFollow();
        }

        internal void set_default()
        {
            _cameraManager.Default();
        }

        internal byte[] take_screenshot(bool thumbnail)
        {
            return _cameraManager.TakeScreenshot(thumbnail);
        }

        internal void rotate_up()
        {
            _cameraManager.CurrentCameraModel.RotateUp();
        }

        internal void rotate_down()
        {
            _cameraManager.CurrentCameraModel.RotateDown();
        }

        internal void rotate_left()
        {
            _cameraManager.CurrentCameraModel.RotateLeft();
        }

        internal void rotate_right()
        {
            _cameraManager.CurrentCameraModel.RotateRight();
        }

        internal void move_up()
        {
            _cameraManager.CurrentCameraModel.MoveUp();
        }

        internal void move_down()
        {
            _cameraManager.CurrentCameraModel.MoveDown();
        }

        internal void move_left()
        {
            _cameraManager.CurrentCameraModel.MoveLeft();
        }

        internal void move_right()
        {
            _cameraManager.CurrentCameraModel.MoveRight();
        }

        internal void wheel_up()
        {
            _cameraManager.CurrentCameraModel.WheelUp();
        }

        internal void wheel_down()
        {
            _cameraManager.CurrentCameraModel.WheelDown();
        }
    }
}
