/*
 * Holds the X and Y difference between two points, first minus second: (5,7) and (2,3) give (3,4).
 */
using System.Windows;

namespace DorroZa.Gui.View.PhysicalNetwork
{
  public struct Delta
  {
    public double m_x;
    public double m_y;

    public Delta(Point p1, Point p2): this(p1.X - p2.X, p1.Y - p2.Y)
    {
    }

    public Delta(double x, double y)
    {
      m_x = x;
      m_y = y;
    }

    public double X => m_x;

    public double Y => m_y;
  }
}
