/*
 * Gets the parent of a slash-separated context path: "/a/b/c" gives "/a/b", "a/" gives "/", and
 * "/" or "" gives null.
 */
using System;
using System.Linq;

namespace DorroZa.Cli
{
  public static class ContextPath
  {
    public static string GetParent( string path )
    {
      string[] parts = path.Split( new[] { '/' }, StringSplitOptions.RemoveEmptyEntries );

      if ( parts.Length == 0 )
      {
        return null;
      }

      if ( parts.Length == 1 )
      {
        return "/";
      }

      return "/" + String.Join( "/", parts.Take( parts.Length - 1 ) );
    }
  }
}
