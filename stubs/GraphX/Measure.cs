// Stands in for GraphX's GraphX.Measure value types (GraphX is not served on NuGet): the plain point and
// size that edge routing points and layout vertex sizes are given in.
namespace GraphX.Measure
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}
