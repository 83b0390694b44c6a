/*
 * Exception for a wrong password, with the fixed message "Invalid password" and optionally the
 * underlying cause.
 */
using System;

namespace DorroZa.DataAccess.ProjectTemplates
{

	public class InvalidPasswordException : Exception
	{
		public InvalidPasswordException() : base("Invalid password")
		{}

		public InvalidPasswordException(Exception innerException) : base("Invalid password", innerException)
		{}
	}
}
