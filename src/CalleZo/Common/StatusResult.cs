/*
 * Carries an operation's outcome as a status code, optional error text and optional exception, and
 * turns it into one log entry. VerifyNoErrors reports success only when all three agree.
 * LogErrorAndOrExceptionMessage may only be called on a non-OK result. It uses LogException when
 * an exception is present and LogError otherwise, appending the caller's context and additional
 * information.
 */
using System;
using System.Text;

using CalleZo.Common.Logging;

namespace CalleZo.Common
{
    public class StatusResult
    {
        public StatusCode StatusCode { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }

        /// <summary>
        /// Verifies StatusCode == OK, ErrorMessage is null or empty and Exception == null.  Indication of a successful operation.
        /// </summary>
        /// <returns></returns>
        public bool VerifyNoErrors()
        {
            if (StatusCode != StatusCode.OK) return false;

            // An OK status with a stored message or exception still counts as failed.
            if (!string.IsNullOrEmpty(ErrorMessage)) return false;

            if (Exception != null) return false;

            return true;
        }

        public void LogErrorAndOrExceptionMessage(string context = "", string additionalInformation = "")
        {
            // Throws instead of logging on an OK result, so callers must check StatusCode first.
            if (StatusCode == StatusCode.OK) throw new Exception(string.Format("StatusResult.LogErrorAndOrExceptionMessage() invoked when StatusCode is StatusCode.OK.  context = '{0}', additionalInformation = '{1}'.", context, additionalInformation));

            StringBuilder providedContextSb = new StringBuilder();

            // ProvidedContextSB
            providedContextSb.AppendLine("An error and/or exception has occurred." + System.Environment.NewLine);

            if (!string.IsNullOrEmpty(context))
            {
                // A period is added only when missing, so "Send failed" and "Send failed." both
                // log as "Context: Send failed.".
                if (context.EndsWith("."))
                {
                    providedContextSb.AppendLine("Context: " + context + System.Environment.NewLine);
                }
                else
                {
                    providedContextSb.AppendLine("Context: " + context + "." + System.Environment.NewLine);
                }
            }

            if (!string.IsNullOrEmpty(additionalInformation))
            {
                if (additionalInformation.EndsWith("."))
                {
                    providedContextSb.AppendLine("AdditionalInformation: " + additionalInformation + System.Environment.NewLine);
                }
                else
                {
                    providedContextSb.AppendLine("AdditionalInformation: " + additionalInformation + "." + System.Environment.NewLine);
                }
            }

            // ExceptionLoggingSB
            StringBuilder exceptionLoggingSb = new StringBuilder();

            if (Exception != null)
            {
                exceptionLoggingSb.AppendLine("An exception has occurred." + System.Environment.NewLine);

                // With no error text, the exception plus the context is logged.
                if (string.IsNullOrEmpty(ErrorMessage))
                {
                    exceptionLoggingSb.Append(providedContextSb.ToString());

                    LoggingUtil.LogException(Exception, exceptionLoggingSb.ToString());
                    return;
                }
                else
                {
                    // possible for the ErrorMessage to contain the same message as the exception.
                    string exceptionMessage = ErrorMessage.Length > 25 ? ErrorMessage.Remove(25) : ErrorMessage;

                    // remove the trailing ellipsis.
                    exceptionMessage = exceptionMessage.Substring(0, exceptionMessage.Length - 1);

                    // ErrorMessage is cut to 25 characters, then one more is dropped. For example,
                    // "Timeout." becomes "Timeout", and a 40-character message becomes its first
                    // 24 characters. If the exception message contains that prefix, the text is
                    // taken as a repeat and not logged again. A one-character ErrorMessage trims
                    // to empty, which every message contains.
                    if (Exception.Message.Contains(exceptionMessage))
                    {
                        exceptionLoggingSb.Append(providedContextSb.ToString());

                        LoggingUtil.LogException(Exception, exceptionLoggingSb.ToString());
                        return;
                    }

                    // Otherwise the error text is logged alongside the exception.
                    exceptionLoggingSb.AppendLine("Including the exception, the following error message details (which may be a duplicate of the exception details) were included in the StatusResult - '" + ErrorMessage + "'." + System.Environment.NewLine);
                    exceptionLoggingSb.Append(providedContextSb.ToString());

                    LoggingUtil.LogException(Exception, exceptionLoggingSb.ToString());
                }
            }
            else
            {
                // errorLoggingSb 
                StringBuilder errorLoggingSb = new StringBuilder();

                // Without an exception, any error text goes to LogError together with the context.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    errorLoggingSb.AppendLine("An error has occurred." + System.Environment.NewLine);
                    errorLoggingSb.AppendLine("The error details are - '" + ErrorMessage + "'." + System.Environment.NewLine);
                    errorLoggingSb.Append(providedContextSb.ToString());

                    LoggingUtil.LogError(errorLoggingSb.ToString());
                    return;
                }
                else
                {
                    // A non-OK status with neither message nor exception still produces an entry
                    // saying no details exist.
                    errorLoggingSb.AppendLine("The StatusCode returned Failure but no further failure details are available." + System.Environment.NewLine);
                    errorLoggingSb.Append(providedContextSb.ToString());

                    LoggingUtil.LogError(errorLoggingSb.ToString());
                }
            }
        }
    }
}
