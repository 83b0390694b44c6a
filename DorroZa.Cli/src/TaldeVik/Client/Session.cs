/*
 * Recognises TaldeVik prompts of the form name:/seg/seg/#> followed by a space, and turns the
 * nested segments into a context path.
 */
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using DorroZa.Cli.Client;

namespace DorroZa.Cli.TaldeVik.Client
{
    public class Session : SessionBase
    {
        public Session(DorroZa.Cli.Client.LowLevel.ISessionFactory sessionFactory, IContextFactory contextFactory, ILog log, bool emitCliTrafficToLog) :
            base(sessionFactory, contextFactory, log, emitCliTrafficToLog)
        { }

        protected override string GetPromptPath(string line)
        {
            Match promptMatch = s_promptRegex.Match(line);
            // Each capture of the repeated path group is one segment, and the segments are joined
            // with slashes. "sw1:/config/vlan/#> " gives "/config/vlan", while "sw1:/#> " or a
            // non-matching line gives "/".
            return $"/{string.Join("/", promptMatch.Groups["path"].Captures.Cast<Capture>().Select(c => c.Value))}";
        }

        protected override bool IsPrompt(string text)
        {
            return s_promptRegex.Match(text).Success;
        }

        private static readonly Regex s_promptRegex = new Regex(@"^(?:[^\:]+)\:\/(?:(?<path>[^\/]+)\/)*\#\> ", RegexOptions.Singleline);
    }
}
