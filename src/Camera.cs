/*
 * Moves a first-person camera from keyboard and mouse input and tells the camera state service
 * what changed. Initialize switches the engine to radians, takes camera 0, sets its view frustum
 * and reports a projection change. Each Update reads the W, A, S, D and left shift keys for
 * movement scaled by elapsed time, and the mouse X and Y values for yaw and pitch. It then applies
 * the rotation, moves the camera and reports a view change. The pitch and yaw angles are kept in a
 * field and build up from frame to frame.
 */
using System;
using ComponentFramework;
using ComponentFramework.Modules;
using MTV3D65;

namespace OctreeRendering {
  /// <summary>
  /// Component encapsulating camera logic.
  /// </summary>
  [AutoLoad]
  class Camera : Component {
    /// <summary>
    /// Initializes a new instance of the <see cref="Camera"/> class.
    /// </summary>
    /// <param name="core">Core</param>
    public Camera(ICore core) : base(core) {
    }

    /// <summary>
    /// Initializes the camera.
    /// </summary>
    public override void Initialize() {
      // Radians are needed because the pitch is clamped to plus or minus pi/2 and the angles go
      // straight to SetRotation.
      base.Core.Engine.SetAngleSystem(CONST_TV_ANGLE.TV_ANGLE_RADIAN);

      camera = this.CameraFactory.GetCamera(0);
      camera.SetViewFrustum(50.0f, 1000.0f, 0.1f);
      this.CameraState.OnProjectionChanged();
    }

    /// <summary>
    /// Updates the camera.
    /// </summary>
    /// <param name="elapsedTime">Elapsed time</param>
    public override void Update(TimeSpan elapsedTime) {
      bool fast = InputEngine.IsKeyPressed(CONST_TV_KEY.TV_KEY_LSHIFT);
      float moveFront = 0.0f, moveStrafe = 0.0f;
      // Holding shift for 0.1 s gives 1.0 * 25 * 0.1 = 2.5 units, or 1.25 without shift; pressing
      // opposite keys cancels out to 0.
      float move = (fast ? 1.0f : 0.5f) * MovementSpeed * (float)elapsedTime.TotalSeconds;
      if (InputEngine.IsKeyPressed(CONST_TV_KEY.TV_KEY_W)) moveFront += move;
      if (InputEngine.IsKeyPressed(CONST_TV_KEY.TV_KEY_S)) moveFront -= move;
      if (InputEngine.IsKeyPressed(CONST_TV_KEY.TV_KEY_A)) moveStrafe -= move;
      if (InputEngine.IsKeyPressed(CONST_TV_KEY.TV_KEY_D)) moveStrafe += move;

      int mouseX = 0, mouseY = 0, scrollWheel = 0;
      bool mouseL = false, mouseOther = false;
      // One variable takes all the remaining button outputs, which are ignored.
      InputEngine.GetMouseState(ref mouseX, ref mouseY, ref mouseL, ref mouseOther, ref mouseOther, ref mouseOther, ref scrollWheel);
      // Pitch is kept within plus or minus pi/2; a mouse Y of 200 adds 200 * 0.0025 = 0.5 rad.
      cameraAngles.X = MathHelper.Clamp(cameraAngles.X + mouseY * CameraRotationSpeed, -(float)Math.PI / 2.0f, (float)Math.PI / 2.0f);
      cameraAngles.Y += mouseX * CameraRotationSpeed;

      // The rotation is set first, so the relative move below uses this frame's angles.
      camera.SetRotation(cameraAngles.X, cameraAngles.Y, 0.0f);
      camera.MoveRelative(moveFront, 0.0f, moveStrafe);

      this.CameraState.OnViewChanged();
    }

    /// <summary>
    /// Gets or sets the ICameraState service dependency.
    /// </summary>
    [ServiceDependency]
    public ICameraState CameraState { private get; set; }

    const float MovementSpeed = 25.0f;
    const float CameraRotationSpeed = 0.5f / 200.0f;
    TVCamera camera;
    Vector2f cameraAngles;
  }
}
