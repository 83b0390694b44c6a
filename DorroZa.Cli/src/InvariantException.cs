/*
 * Reports a broken invariant. The two-argument form prefixes the runtime type name of the
 * offending object, giving for example "Broken invariant for X: Current context is null."
 */
using System;
using log4net;

namespace DorroZa.Cli
{
  public class InvariantException : Exception
  {
    public InvariantException( string message )
      : base( message )
    {
    }

    public InvariantException( object offendedObject, string message )
      : this( string.Format( "Broken invariant for {0}: {1}", offendedObject.GetType().Name, message ) )
    {
    }
  }
}
