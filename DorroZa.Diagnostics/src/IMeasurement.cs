/*
 * A measurement result: a nullable numeric value with a comment string.
 */
namespace DorroZa.Diagnostics
{
    public interface IMeasurement
    {
        double? Value { get; }
        string Comment { get; }

    }
}
