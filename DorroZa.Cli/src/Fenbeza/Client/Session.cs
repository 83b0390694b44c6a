/*
 * Treats only the exact text "/ # " as a prompt and reports "/" as every context path, because
 * this CLI has no nested contexts.
 */
using log4net;
using DorroZa.Cli.Client;

namespace DorroZa.Cli.Fenbeza.Client
{
    public class Session : SessionBase
    {
        public Session(DorroZa.Cli.Client.LowLevel.ISessionFactory sessionFactory, IContextFactory contextFactory, ILog log, bool emitCliTrafficToLog) :
            base(sessionFactory, contextFactory, log, emitCliTrafficToLog)
        { }

        protected override string GetPromptPath(string line)
        {
            //Fenbeza has no contexts
            return "/";
        }

        protected override bool IsPrompt(string text)
        {
            return text == "/ # ";
        }
    }
}
