/*
 * Holds the type and name of the AAA login method.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa
{
    public class LoginMethod
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }
}
