/*
 * Immutable measurement result: a nullable value, where null marks a failed reading, plus an
 * optional comment.
 */
namespace DorroZa.Diagnostics
{
    public class Measurement : IMeasurement
    {
        public Measurement(double? value, string comment)
        {
            Value = value;
            Comment = comment;
        }

        public double? Value { get; }

        public string Comment { get; }
    }
}
