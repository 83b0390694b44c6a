namespace DorroZa.Simulator.Models
{
    /// <summary>
    /// Falling and rising levels are stored as given, with no ordering checked.
    /// </summary>
    public class Threshold
    {
        public int Falling { get; set; }
        public int Rising { get; set; }
    }
}
