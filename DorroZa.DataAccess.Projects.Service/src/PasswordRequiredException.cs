/*
 * Signals that a project archive could not be opened without a password.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service
{
    public class PasswordRequiredException : Exception
    {
    }
}
