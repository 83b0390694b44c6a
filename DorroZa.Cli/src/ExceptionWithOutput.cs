/*
 * Base for exceptions carrying CLI output. The lines are joined with CRLF and placed in the
 * message between dashed separator lines, and the same array is exposed as Output.
 */
using System.Collections.Generic;

namespace DorroZa.Cli
{
  public abstract class ExceptionWithOutput : Exception
  {
    private readonly string[] m_output;

    protected ExceptionWithOutput( string message, string[] output )
      : base( string.Format( "{0}\r\n---------Output---------\r\n{1}\r\n------------------------",
                             message, string.Join( "\r\n", output ) ) )
    {
      m_output = output;
    }

    public IEnumerable<string> Output
    {
      get { return m_output; }
    }
  }
}
