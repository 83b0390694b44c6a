/*
 * Abstract root of this library's exceptions, built from a message only.
 */
using System;

namespace DorroZa.Cli
{
  public abstract class Exception : System.Exception
  {
    protected Exception( string message )
      : base( message )
    {
    }
  }
}
