/*
 * Creates measurements: a reading carries its value and an optional comment, while an error
 * carries only a comment and a null value.
 */
namespace DorroZa.Diagnostics
{
    public class MeasurementFactory : IMeasurementFactory
    {
        public IMeasurement Create(double value, string comment = null)
        {
            return new Measurement(value, comment);
        }

        public IMeasurement CreateWithError(string comment)
        {
            return new Measurement(null, comment);
        }
    }
}
