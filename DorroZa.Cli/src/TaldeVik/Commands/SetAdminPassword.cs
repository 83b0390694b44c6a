/*
 * Sets the device's admin password from the AAA configuration context and then saves the running
 * configuration to startup. The constructor rejects null, and it rejects any password containing
 * CR or LF, because the password is formatted into a single command line. The finally block aborts
 * contexts until the session is back at root, whether or not the change succeeded.
 */
using System;
using DorroZa.Cli.Commands.Exceptions;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetAdminPassword : Command
    {
        public string Password { get; }

        public SetAdminPassword(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            if (password.IndexOfAny(new[] { '\r', '\n' }) >= 0)
            {
                throw new ArgumentException("Password must not contain line breaks.", "password");
            }

            Password = password;
        }

        public override void Execute()
        {
            this.GoToContext("/config/aaa");
            try
            {
                Exec(string.Format("username admin {0}", Password), "/config/aaa", "/config/aaa");
                // The two "end" commands climb from /config/aaa back to root, which must hold
                // before the configuration is saved.
                ExecNoOutput("end");
                ExecNoOutput("end");
                ContextMustBe("/");

                Exec(new CopyRunningToStart());
            }
            finally
            {
                while (Session.CurrentContext.Path != "/")
                {
                    this.AbortContext(false);
                }
            }
        }
    }
}
