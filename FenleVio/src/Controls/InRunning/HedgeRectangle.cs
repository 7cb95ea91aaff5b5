/*
 * Pairs a rectangle with the brush meant to fill it, and reports whether a given point lies inside
 * that rectangle through Rectangle.Contains.
 */
using System.Drawing;

namespace FenleVio.Controls.InRunning
{
    public class HedgeRectangle
    {
        public Rectangle Rectangle { get; set; }
        public Brush Brush { get; set; }
        public HedgeRectangle(Rectangle Rectangle, Brush Brush)
        {
            this.Rectangle = Rectangle;
            this.Brush = Brush;
        }
        public bool Contains( Point pt )
        {
            return Rectangle.Contains( pt );
        }
    }
}
