namespace DorroZa.Cli
{
  /// <summary>
  /// Boxes a setting value so that a null reference ("leave unchanged") differs from a reference
  /// holding null ("remove the setting").
  /// </summary>
  public class Reference<T>
  {
    public Reference( T value )
    {
      Value = value;
    }

    public T Value { get; }
  }
}
