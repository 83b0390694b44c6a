/*
 * Model, family, location and hostname text describing a template device.
 */
namespace DorroZa.Models.ProjectTemplates
{
    public interface IDeviceDescription
    {
        string Model { get; }
        string Family { get; }
        string Location { get; }
        string Hostname { get; }
    }
}
