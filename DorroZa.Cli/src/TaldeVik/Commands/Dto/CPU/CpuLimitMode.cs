/*
 * Auto, Manual and Disabled take the implicit values 0, 1 and 2.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.CPU
{
    public enum CpuLimitMode
    {
        Auto,
        Manual,
        Disabled
    }
}
