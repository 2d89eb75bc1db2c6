/*
 * Fills rounded rectangles by joining four quarter-circle corner arcs into one closed path.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZalroNo
{
    public static class GraphicsUtils
    {
        /// <summary>
        /// Fills a rectangle whose corners are rounded with the given radius; a radius of zero fills
        /// a plain rectangle.
        /// </summary>
        public static void RoundRectangle(Graphics graphics, Color color, float x, float y, float width, float height, float radius)
        {
            using (Brush brush = new SolidBrush(color))
            {
                float d = radius * 2;
                // A plain fill is used when the corner diameter is zero or less, or larger than
                // the box. On a 75 by 23 box, radius 5 gives d = 10 and rounded corners, while
                // radius 12 gives d = 24 > 23 and square corners.
                if (d <= 0 || d > width || d > height)
                {
                    graphics.FillRectangle(brush, x, y, width, height);
                    return;
                }
                using (GraphicsPath path = new GraphicsPath())
                {
                    // The arcs go clockwise from the top-left corner at 180, 270, 0 and 90
                    // degrees, each drawn in a d by d square. The path links them with straight
                    // edges, and CloseFigure adds the left one.
                    path.AddArc(x, y, d, d, 180, 90);
                    path.AddArc(x + width - d, y, d, d, 270, 90);
                    path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
                    path.AddArc(x, y + height - d, d, d, 90, 90);
                    path.CloseFigure();
                    graphics.FillPath(brush, path);
                }
            }
        }
    }
}
