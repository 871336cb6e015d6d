using System;
using System.Linq;
using System.Text;

namespace CalleZo.Common.Logging
{
  /// <summary>
  /// Formats an exception and its first inner exception into plain text for the logs.
  /// </summary>
  public class ExceptionDetailsForMessageLog
  {
    // CRITICAL NOTE: Any changes to this class MUST be replicated to all related classes in the several Com Item Report 
    //    Processing Services.

    // ********************************************
    // THIS GETS AN EXCEPTION INFORMATION STRING
    //    REFERENCED BY THE ERROR MESSAGE LOGGING CLASSES AND WINDOWS EVENT LOGGING CLASSES.
    // ********************************************
    public static string GetExceptionDetailsForMessageLog(Exception e, string additionalInfo = "", string methodName = "", bool isInnerException = false)
    {
      StringBuilder messageLog = new StringBuilder();

      String indent = string.Empty;
      string innerExceptionIdentifier = string.Empty;
      if (isInnerException)
      {
        // Inner exceptions are indented with a tab and each line is tagged "INNER".
        indent = "\t";
        innerExceptionIdentifier = "INNER ";

        messageLog.AppendLine(indent + "**INNER** Exception Details:");
        messageLog.AppendLine(String.Format("{0}{1}.", indent, GetExceptionTypeMessage(e)));
        messageLog.AppendLine();
      }
      else
      {
        messageLog.AppendLine("Exception Details:");
        messageLog.AppendLine();
        messageLog.AppendLine(String.Format("Type: {0}", GetExceptionTypeMessage(e)));
        if (!String.IsNullOrEmpty(methodName))
          messageLog.AppendLine("Method Name: " + methodName);
        messageLog.AppendLine();
        if (!String.IsNullOrEmpty(additionalInfo))
        {
          messageLog.AppendLine("Additional Information: " + additionalInfo);
          messageLog.AppendLine();
        }
      }

      // Populate the indvidual details
      if (e is System.Runtime.CompilerServices.RuntimeWrappedException)
      {
        messageLog.AppendLine(indent + innerExceptionIdentifier + GetRuntimeWrappedExceptionDetails((e as System.Runtime.CompilerServices.RuntimeWrappedException), indent));
      }
      else if (e is System.Runtime.InteropServices.COMException)
      {
        messageLog.AppendLine(indent + innerExceptionIdentifier + GetCOMExceptionDetails((e as System.Runtime.InteropServices.COMException), indent));
      }
      else // default
      {
        messageLog.AppendLine(indent + innerExceptionIdentifier + "Exception Type - " + e.GetType().FullName);
      }
      messageLog.AppendLine(indent + innerExceptionIdentifier + "HelpLink - " + e.HelpLink);
      messageLog.AppendLine(String.Format("{0}{1}HResult - {2}", indent, innerExceptionIdentifier, e.HResult));
      messageLog.AppendLine(indent + innerExceptionIdentifier + "Message - " + e.Message);
      messageLog.AppendLine(indent + innerExceptionIdentifier + "StackTrace - " + e.StackTrace);
      messageLog.AppendLine(indent + innerExceptionIdentifier + "Source - " + e.Source);

      // Important: Recursively add any inner exception information.
      if (!isInnerException && (e.InnerException != null))
      {
        messageLog.AppendLine("");
        messageLog.AppendLine(GetExceptionDetailsForMessageLog(e.InnerException, "", "", true));
      }

      return messageLog.ToString();
    }

    /// <summary>
    /// Only ever returns a string, though the return type is object; String.Format turns it into
    /// text.
    /// </summary>
    private static object GetExceptionTypeMessage(Exception e)
    {
      if (e is System.Runtime.CompilerServices.RuntimeWrappedException)
      {
        return "A RuntimeWrappedException occurred.";
      }
      else if (e is System.Runtime.InteropServices.COMException)
        return "A COMException occurred.";
      else
        return ("A " + e.GetType().FullName + " occurred.");
    }

    private static string GetRuntimeWrappedExceptionDetails(System.Runtime.CompilerServices.RuntimeWrappedException rwe, String indent)
    {
      StringBuilder message = new StringBuilder();

      // Each try keeps a failure in the wrapped object's GetType or ToString from stopping the
      // rest of the detail text.
      try
      {
        // RuntimeWrappedException is a specialized generic runtime exception designed to force any exception object to
        // descend from System.Exception. It is similar to bodging an int into an object.
        System.Type wrappedType = rwe.WrappedException.GetType();
        if (wrappedType == null)
        {
          message.AppendLine(indent + "RuntimeWrappedException.WrappedException.GetType() returned NULL.");
        }
        else
        {
          string wrappedTypeName = wrappedType.FullName;
          if (wrappedTypeName == null)
          {
            message.AppendLine(indent + "RuntimeWrappedException.WrappedException.GetType().FullName returned NULL.");
          }
          else
          {
            message.AppendLine(indent + "RuntimeWrappedException Type - " + wrappedTypeName);
          }
        }
      }
      catch (Exception typeException)
      {
        StringBuilder typeExceptionBuilder = new StringBuilder();
        typeExceptionBuilder.AppendLine();
        typeExceptionBuilder.AppendLine(indent + "An exception occurred in call to RuntimeWrappedException.WrappedException.GetType().FullName.");
        typeExceptionBuilder.AppendLine(indent + "  The exception message is: " + typeException.Message);
        typeExceptionBuilder.AppendLine();

        message.Append(typeExceptionBuilder.ToString());
      }

      try
      {
        string toString = rwe.WrappedException.ToString();
        if (toString == null)
        {
          message.AppendLine(indent + "RuntimeWrappedException.WrappedException.ToString() returned NULL.");
        }
        else
        {
          // ToString is called a second time here, so the text written can differ from what was
          // null-checked above.
          message.AppendLine(indent + "RuntimeWrappedException.ToString() - " + rwe.WrappedException.ToString());
        }
      }
      catch (Exception toStringException)
      {
        StringBuilder toStringExceptionBuilder = new StringBuilder();
        toStringExceptionBuilder.AppendLine();
        toStringExceptionBuilder.AppendLine(indent + "An exception occurred in call to RuntimeWrappedException.WrappedException.ToString().");
        toStringExceptionBuilder.AppendLine(indent + "  The exception message is: " + toStringException.Message);
        toStringExceptionBuilder.AppendLine();

        message.Append(toStringExceptionBuilder.ToString());
      }

      return message.ToString();
    }

    private static string GetCOMExceptionDetails(System.Runtime.InteropServices.COMException comException, String indent)
    {
      StringBuilder message = new StringBuilder();

      try
      {
        // COMException is a class that represents errors that occur during COM interop calls or when
        // calling the System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Int32) 
        // method. If an HRESULT is not otherwise mapped to another exception type, it is converted to 
        // a COMException exception.
        // It contains information about: ErrorCode, Message, Source, and StackTrace.
        // toString() returns the fully qualified name of the COM exception including: Message, HRESULT 
        // (represented as E_STRING - e.g. E_F-0000F), Source, and StackTrace.
        string toString = comException.ToString();
        if (toString == null)
        {
          message.AppendLine(indent + "comException.ToString() returned NULL.");
        }
        else
        {
          message.AppendLine(indent + "comException.ToString() - " + toString);
        }
      }
      catch (Exception toStringException)
      {
        StringBuilder toStringExceptionBuilder = new StringBuilder();
        toStringExceptionBuilder.AppendLine();
        toStringExceptionBuilder.AppendLine(indent + "An exception occurred in call to COMException.ToString().");
        toStringExceptionBuilder.AppendLine(indent + "  The exception message is: " + toStringException.Message);
        toStringExceptionBuilder.AppendLine();

        // AppendLine after a block that already ends in a blank line leaves an extra empty line.
        message.AppendLine(toStringExceptionBuilder.ToString());
      }

      return message.ToString();
    }
  }
}
