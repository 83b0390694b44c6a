namespace DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl
{
    /// <summary>
    /// Frame buffering delay threshold.
    /// </summary>
    public enum GhsThreshold
    {
        /// <summary>
        /// Disabled
        /// <para>The device will not accept any G.hs frames</para>
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// Low
        /// <para>
        /// <para>G.hs frame bufferring is enabled. The buffering delay threshold is 2ms.</para>
        /// <a href="https://www.ti.com/lit/ml/slaa524/slaa524.pdf?ts=1632897648487">[PDF] Integrated SHDSL Modems Designing OAM Features (Rev. D)</a>
        /// </para>
        /// </summary>
        Low = 1,

        /// <summary>
        /// Medium
        /// <para>
        /// <para>G.hs frame bufferring is enabled. The buffering delay threshold is 10ms.</para>
        /// <a href="https://www.ti.com/lit/ml/slaa524/slaa524.pdf?ts=1632897648487">[PDF] Integrated SHDSL Modems Designing OAM Features (Rev. D)</a>
        /// </para>
        /// </summary>
        Medium = 2,

        /// <summary>
        /// High
        /// <para>
        /// <para>G.hs frame bufferring is enabled. The buffering delay threshold is 20ms.</para>
        /// <a href="https://www.ti.com/lit/ml/slaa524/slaa524.pdf?ts=1632897648487">[PDF] Integrated SHDSL Modems Designing OAM Features (Rev. D)</a>
        /// </para>
        /// </summary>
        High = 3


    }
}
