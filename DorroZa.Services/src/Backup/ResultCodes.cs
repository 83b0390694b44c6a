/*
 * Two-valued outcome of restoring or replacing a device configuration.
 */
namespace DorroZa.Services.Backup
{
    public enum ResultCodes
    {
        Success,
        Failed
    }
}
