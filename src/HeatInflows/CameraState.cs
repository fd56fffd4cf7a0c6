using Renga;

namespace TalbeTra.Modules.HeatInflows
{
    /// <summary>
    /// Where a 3D view's camera looks from and to, to be saved and put back.
    /// </summary>
    internal class CameraState
    {
        private readonly FloatPoint3D m_focus;
        private readonly FloatPoint3D m_position;
        private readonly FloatVector3D m_up;

        public CameraState(FloatPoint3D focus, FloatPoint3D position, FloatVector3D up)
        {
            m_focus = focus;
            m_position = position;
            m_up = up;
        }

        public static CameraState FromCamera(ICamera3D camera)
        {
            return new CameraState(camera.FocusPoint, camera.Position, camera.UpVector);
        }

        public void ToCamera(ICamera3D camera)
        {
            camera.LookAt(m_focus, m_position, m_up);
        }
    }
}
