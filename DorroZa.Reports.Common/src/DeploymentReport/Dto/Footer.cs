/*
 * Has no members; Report still creates one by default, so a new Report never has a null Footer.
 */
namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Footer
    {
    }
}
