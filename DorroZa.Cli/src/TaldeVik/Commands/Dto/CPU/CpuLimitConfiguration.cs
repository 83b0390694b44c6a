/*
 * Pairs a CPU speed limit with the mode that applies it.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.CPU
{
    public class CpuLimitConfiguration
    {
        public CpuSpeedLimit CpuSpeedLimit { get; set; }
        public CpuLimitMode CpuLimitMode { get; set; }
    }
}
