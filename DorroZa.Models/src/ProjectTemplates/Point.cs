/*
 * Integer coordinate pair used for template positions; any int values, negatives included, are
 * accepted.
 */
namespace DorroZa.Models.ProjectTemplates
{
    public class Point : IPoint
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }
}
