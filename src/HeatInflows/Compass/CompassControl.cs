/*
 * Draws a compass rose: a ring with eight ticks and a red-and-blue needle turned RotationAngle
 * degrees clockwise from straight up. A mouse press, or a drag with the left button held, turns
 * the pointer position into an angle and assigns it to RotationAngle. That setter repaints and
 * raises RotationAngleChanged only when the value differs. SetDirection snaps the needle to one of
 * eight 45-degree steps.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TalbeTra.Modules.HeatInflows.Compass
{
    /// <summary>
    /// A compass rose whose north arrow is turned by RotationAngle, in degrees clockwise. Dragging
    /// on it with the mouse turns the arrow towards the pointer.
    /// </summary>
    public class CompassControl : Control
    {
        private float m_rotationAngle;

        public event EventHandler RotationAngleChanged;

        public CompassControl()
        {
            // Double buffering avoids flicker while the needle is dragged. ResizeRedraw repaints
            // the whole control after a resize, so it stays centred.
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public float RotationAngle
        {
            get => m_rotationAngle;
            set
            {
                // If a handler assigns the same value back, the setter returns here instead of
                // raising the event again.
                if (m_rotationAngle == value)
                    return;
                m_rotationAngle = value;
                Invalidate();
                RotationAngleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetDirection(Direction direction)
        {
            // Each step of Direction's integer value is 45 degrees; for example, value 3 gives
            // 135.
            RotationAngle = (int)direction * 45;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            TurnTowards(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
                TurnTowards(e);
        }

        /// <summary>
        /// The angle of the pointer from straight up, clockwise, in [0, 360).
        /// </summary>
        private void TurnTowards(MouseEventArgs e)
        {
            // The offsets are measured from the control's centre, and screen y grows downward.
            double dx = e.X - Width / 2.0, dy = e.Y - Height / 2.0;
            // A press exactly on the centre has no direction, so the angle is left as it is.
            if (dx == 0 && dy == 0)
                return;
            // Atan2(dx, -dy) measures clockwise from up. A pointer to the right (dx=10, dy=0)
            // gives 90, one below (dx=0, dy=10) gives 180, and one to the left gives -90.
            var angle = Math.Atan2(dx, -dy) * 180 / Math.PI;
            // Adding 360 before the modulo maps -90 to 270, keeping the result in [0, 360), and
            // the angle is rounded to a tenth of a degree.
            RotationAngle = (float)Math.Round((angle + 360) % 360, 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The ring leaves 30 pixels inside the smaller side's half; a 200×160 control gives a
            // radius of 50.
            float radius = Math.Min(Width, Height) / 2f - 30;
            g.TranslateTransform(Width / 2f, Height / 2f);
            using (var pen = new Pen(Utils.CyanBlue, 2))
                g.DrawEllipse(pen, -radius, -radius, 2 * radius, 2 * radius);
            // A tick for each of the eight directions, whose buttons stand around the control.
            for (int i = 0; i < 8; i++)
            {
                // Tick i sits i×45 degrees clockwise from up. Sine gives x and negative cosine
                // gives y, because y runs downward.
                float x = (float)Math.Sin(i * Math.PI / 4), y = (float)-Math.Cos(i * Math.PI / 4);
                g.DrawLine(Pens.Gray, x * radius, y * radius, x * (radius - 10), y * (radius - 10));
            }
            // The rotation is applied after the ring and ticks, so only the needle turns.
            g.RotateTransform(RotationAngle);
            using (var north = new SolidBrush(System.Drawing.Color.FromArgb(200, 40, 40)))
            using (var south = new SolidBrush(Utils.Blue))
            {
                g.FillPolygon(north, new[] { new PointF(0, -radius + 12), new PointF(-12, 0), new PointF(12, 0) });
                g.FillPolygon(south, new[] { new PointF(0, radius - 12), new PointF(-12, 0), new PointF(12, 0) });
            }
        }
    }
}
