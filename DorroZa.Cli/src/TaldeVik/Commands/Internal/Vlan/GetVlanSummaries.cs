/*
 * Runs 'show vlans' from '/' and turns the listing into one Summary per VLAN. Untagged ports come
 * from each record's first line and tagged ports from the 'T:' line below it. ParseOutput cuts the
 * listing down to the record lines for the OS version and trims trailing whitespace.
 * ParseVlanSummaries is a lazy iterator that builds and yields the records, and Execute's ToArray
 * drives it, so parse errors and cancellation surface inside Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    public class GetVlanSummaries : Command<Summary[]>
    {
        /// <summary>
        /// The known ports that PortNameParser.ResolvePortNames resolves parsed port names against.
        /// </summary>
        private readonly ISet<SingleTaldeVikPortName> m_allPorts;

        private static readonly Regex s_rxTaldeVik4SummaryHeader = new Regex("^VID\\s+Name\\s+Oper\\s+Untagged/Tagged\\s*", 
                                                                         RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxTaldeVik4FooterLine = new Regex("^\\-{5,}\\s*", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Captures a VLAN id of one to four digits, a name of up to 15 non-space characters, an
        /// oper field, and the text after 'U:'. For example, '1 default up U:' gives vid 1, name
        /// 'default', oper 'up' and empty ports. The oper value is not stored.
        /// </summary>
        private static readonly Regex s_rxFirstVlanLine = new Regex(@"^\s*(?<vid>[0-9]{1,4})\s(?<name>[^\s]{1,15})\s+(?<oper>[^\s]{1,4})\s+U:(?<ports>.*)",
            RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Exactly 27 whitespace characters must come before 'T:', so the tagged-port line must sit
        /// in that column.
        /// </summary>
        private static readonly Regex s_rxSecondVlanLine =
            new Regex(@"^\s{27}T:(?<ports>.*)",
                RegexOptions.Compiled | RegexOptions.Singleline);

        public GetVlanSummaries(ISet<SingleTaldeVikPortName> allPorts)
        {
            if (allPorts == null) throw new ArgumentNullException(nameof(allPorts));

            m_allPorts = allPorts;
        }

        public override Summary[] Execute()
        {
            var summaryOutput = Exec("show vlans", "/", "/");

            return ParseOutput(summaryOutput).ToArray();
        }

        private IEnumerable<Summary> ParseOutput(IEnumerable<string> vlanSummaryOutput)
        {
            IEnumerable<string> lines;

            if (OsVersion.Fullfills(Common.Version.Version5))
            {
                // On 5.x, everything from the first VLAN record line to the end of the output is
                // parsed.
                lines = vlanSummaryOutput.SkipWhile(line => !s_rxFirstVlanLine.IsMatch(line));
            }
            else
            {
                // On 4.x, parsing starts two lines after the column header, which skips the header
                // and the line after it. It stops at the first line of five or more dashes.
                lines = vlanSummaryOutput
                    .SkipWhile(line => !s_rxTaldeVik4SummaryHeader.IsMatch(line))
                    .Skip(2)
                    .TakeWhile(line => !s_rxTaldeVik4FooterLine.IsMatch(line));
            }

            // TrimEnd turns whitespace-only lines into the empty lines that separate records.
            return ParseVlanSummaries(lines.Select(line => line.TrimEnd()));
        }

        private IEnumerable<Summary> ParseVlanSummaries(IEnumerable<string> lines)
        {
            Summary currentVlanSummary = null;
            bool currentVlanSummaryYielded = false;

            foreach (string line in lines)
            {
                CheckCancellation();

                // A record is yielded at a blank line, or after the last line if it has not been
                // yielded yet, and a leading blank line yields null.
                if (line == "")
                {
                    yield return currentVlanSummary;
                    currentVlanSummaryYielded = true;
                    continue;
                }

                var firstLine = s_rxFirstVlanLine.Match(line);
                if (firstLine.Success)
                {
                    // A new first line replaces the current record and marks it as not yet
                    // yielded.
                    currentVlanSummary = MakeVlanSummary(firstLine, lines);
                    currentVlanSummaryYielded = false;
                    continue;
                }

                if (currentVlanSummary == null)
                {
                    throw new CommandErrorException(
                        $"Non first line of VLAN record: {line}\r\nExpected there to have been a start of the VLAN record!", lines);
                }

                var secondLine = s_rxSecondVlanLine.Match(line);
                if (!secondLine.Success)
                {
                    throw new CommandErrorException("Expected a line for tagged ports", lines);
                }
                try
                {
                    // A second 'T:' line for the same record replaces the tagged list, and OfType
                    // keeps only results that are BasePortName.
                    currentVlanSummary.TaggedPorts =
                        PortNameParser.ResolvePortNames(PortNameParser.ParseTaldeVikPorts(secondLine.Groups["ports"].Value, OsVersion), m_allPorts)
                            .OfType<BasePortName>()
                            .ToList();
                }
                catch (FormatException e)
                {
                    throw new CommandErrorException(e.Message, lines);
                }
            }

            if (currentVlanSummary != null && !currentVlanSummaryYielded)
            {
                yield return currentVlanSummary;
            }
        }

        private Summary MakeVlanSummary(Match firstLineMatch, IEnumerable<string> commandOutputLines)
        {
            try
            {
                // uint.Parse cannot fail here because the pattern admits only one to four digits.
                // A FormatException from PortNameParser is rewrapped with the full output lines.
                return new Summary
                {
                    Vid = uint.Parse(firstLineMatch.Groups["vid"].Value),
                    Name = firstLineMatch.Groups["name"].Value,
                    UntaggedPorts = PortNameParser.ResolvePortNames(PortNameParser.ParseTaldeVikPorts(firstLineMatch.Groups["ports"].Value, OsVersion), m_allPorts)
                        .OfType<BasePortName>()
                        .ToList()
                };
            }
            catch (FormatException e)
            {
                throw new CommandErrorException(e.Message, commandOutputLines);
            }
        }
    }
}
