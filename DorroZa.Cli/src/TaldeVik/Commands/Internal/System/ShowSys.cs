/*
 * Runs 'show sys' with '/' as both context arguments and reads three fields from the returned
 * lines into a SystemInfo. Each field comes from the first line its unanchored label pattern
 * matches, and the value is the 17 characters after the colon, trimmed. The lines are only parsed
 * when OsVersion.Fullfills accepts 4.13.2; otherwise all three fields are set to null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.System
{
    public class ShowSys: Command<SystemInfo>
    {
        /// <summary>
        /// The line only matches if at least 17 characters follow the colon and any spaces. For
        /// example, 'Architecture : ' followed by a value padded to 17 characters yields that value
        /// with the padding trimmed. Singleline also lets '.' take a newline.
        /// </summary>
        private static readonly Regex s_architectureRx = new Regex(@"Architecture\s*\:\s*(?<architecture>.{17})", RegexOptions.IgnoreCase |
                                                                                                                 RegexOptions.Compiled |
                                                                                                                 RegexOptions.Singleline);

        private static readonly Regex s_platformRx = new Regex(@"Platform\s*\:\s*(?<platform>.{17})", RegexOptions.IgnoreCase |
                                                                                                      RegexOptions.Compiled |
                                                                                                      RegexOptions.Singleline);

        private static readonly Regex s_productFamilyRx = new Regex(@"Product Family\s*\:\s*(?<product>.{17})", RegexOptions.IgnoreCase |
                                                                                                                RegexOptions.Compiled |
                                                                                                                RegexOptions.Singleline);

        public override SystemInfo Execute()
        {
            var output = Exec("show sys", "/", "/");
            return ParseOutput(output);
        }

        private SystemInfo ParseOutput(IList<string> lineOutput)
        {
            // Empty output is rejected before the version check, so it fails on every OS version.
            if (lineOutput.Count == 0)
            {
                throw new NoCommandOutputException(GetType());
            }

            var systemInfo = new SystemInfo();
            if (OsVersion.Fullfills(Version.Parse("4.13.2")))
            {
                // Match is a class, so FirstOrDefault gives null when no line matched, and the
                // null checks below rely on that.
                var architectureMatch = lineOutput.Select(l => s_architectureRx.Match(l)).FirstOrDefault(m => m.Success);
                var platformMatch = lineOutput.Select(l => s_platformRx.Match(l)).FirstOrDefault(m => m.Success);
                var productMatch = lineOutput.Select(l => s_productFamilyRx.Match(l)).FirstOrDefault(m => m.Success);

                // The output is treated as an error only when none of the three labels is found; a
                // partial match leaves the missing fields null.
                if (architectureMatch == null && platformMatch == null && productMatch == null)
                {
                    throw new CommandErrorException(lineOutput);
                }

                systemInfo.Architecture = architectureMatch != null ? architectureMatch.Groups["architecture"].Captures[0].Value.Trim() : null;
                systemInfo.Platform = platformMatch != null ? platformMatch.Groups["platform"].Captures[0].Value.Trim() : null;
                systemInfo.Product = productMatch != null ? productMatch.Groups["product"].Captures[0].Value.Trim() : null;
            }
            else
            {
                systemInfo.Architecture = null;
                systemInfo.Platform = null;
                systemInfo.Product = null;
            }

            return systemInfo;
        }
    }
}
