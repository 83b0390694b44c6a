/*
 * Creates measurements either from a value with an optional comment, or as an error.
 */
namespace DorroZa.Diagnostics
{
    public interface IMeasurementFactory
    {
        IMeasurement Create(double value, string comment = null);

        IMeasurement CreateWithError(string comment);
    }
}
