using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;

namespace DorroZa.Gui.CrashDump
{
  /// <summary>
  /// XML form of an exception: an element named after the exception type, holding its message,
  /// stack frames, Data entries and, nested inside, the same form for each inner exception.
  /// </summary>
  public class ExceptionXElement : XElement
  {
    public ExceptionXElement(Exception exception)
      : this(exception, false)
    {
    }

    public ExceptionXElement(Exception exception, bool omitStackTrace)
      : base(new Func<XElement>(() =>
      {
        // The check runs inside the lambda because the lambda is evaluated before the base
        // constructor, so nothing else can run first.
        if (exception == null)
        {
          throw new ArgumentNullException("exception");
        }
        // Get the exception type name.
        var xElement = new XElement(exception.GetType().ToString());
        //
        // Insert the optional exception message.
        //
        if (exception.Message != null)
        {
          xElement.Add(new XElement("Message", exception.Message));
        }
        //
        // Insert the optional stack trace, pretty printing it.
        //
        if (!omitStackTrace && exception.StackTrace != null)
        {
          // Each line needs at least 6 characters, or Substring throws. Trim also drops the '\r'
          // left by splitting on '\n', so "   at A.B()\r" becomes "A.B()".
          xElement.Add(new XElement("StackTrace",
              //
              // Note that each frame in the stack trace has the following
              // format:
              //
              //   "   at ASSEMBLY.METHOD"
              //
              // That is, 3 spaces, the "at" word, a space, and the
              // assembly-qualified method name. Remove the first 6 characters
              // from the assembly-qualified method name so that a single frame
              // takes up one line in a tooltip (otherwise, the frame will be
              // wrapped to two lines in the tooltip.)
              //
              exception.StackTrace.Split('\n').Select(
                  frame => new
                  {
                    oldFrame = frame,
                    prettierFrame = frame.Substring(6).Trim()
                  }).Select(a => new XElement("Frame", a.prettierFrame))));
        }
        //
        // Insert the optional exception data, if any exist in the exception.
        //
        if (exception.Data.Count > 0)
        {
          // Each key's string form becomes an element name, and a null value is written as the
          // text "null".
          xElement.Add(new XElement("Data", 
                        exception.Data.Cast<DictionaryEntry>()
                        .Select(entry => new { entry, key = entry.Key.ToString() })
                        .Select(a => new { a, value = a.entry.Value == null ? "null" : a.entry.Value.ToString()}).Select(a => new XElement(a.a.key, a.value))));
        }
        //
        // Recursively append inner exception information.
        //
        if (exception.InnerException != null)
        {
          // Inner exceptions nest one level per link in the chain and use the same omitStackTrace
          // setting.
          xElement.Add(new ExceptionXElement(exception.InnerException, omitStackTrace));
        }
        //
        // Return the inner element.
        //
        return xElement;
      }).Invoke())
    {
      // <Note>
      //   Delegating constructors cannot access "this" until the delegated-to
      //   constructor has returned. Because of that, the delegated-to constructor
      //   is constructing its own "inner" XElement, and returns that as a complete
      //   XElement. The delegating constructor (this one) will choose the return
      //   value as its own, passing it to the XElement base class constructor.
      // </Note>
    }
  }
}
