/*
 * Turns libssh2 return codes into IOException-derived errors. ThrowOnError passes zero or positive
 * codes through and throws for negative ones. The message combines the code with the session's
 * last libssh2 error, for example "Error: -1, " followed by that text.
 */
using System;

namespace DorroZa.Cli.Client.LowLevel
{
    public class SshException : System.IO.IOException
    {
        public SshException(int errorCode, string errorMessage)
            : base(string.Format("Error: {0}, {1}", errorCode, errorMessage))
        {
        }

        public static void ThrowOnError(IntPtr session, int rc)
        {
            if (rc >= 0)
            {
                return;
            }

            throw Create(session, rc);
        }

        public static SshException Create(IntPtr session, int rc)
        {
            string errorMessage;
            LibSsh2.libssh2_session_last_error(session, out errorMessage);
            return new SshException(rc, errorMessage);
        }
    }
}
