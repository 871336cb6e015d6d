using System;
using System.Threading;

using CalleZo.Common.Logging;
using CalleZo.Common.Utilities;
using CalleZo.Redemption;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace CalleZo.PostReportingProcessing.OutboxBackgroundProcessor
{
  /// <summary>
  /// For Outlook 2007 and older: a background thread that, at an interval, hands every item waiting
  /// in the Outbox to RedemptionSafeItem.Send, so reports do not stay there. Failures are logged
  /// and the thread carries on.
  /// </summary>
  public class OutboxBackgroundProcessor
  {
    /// <summary>
    /// The wait before each pass over the Outbox.
    /// </summary>
    private const int IntervalInMilliseconds = 60000;

    #region Private properties
    private Outlook.NameSpace Session { get; set; }
    #endregion

    public OutboxBackgroundProcessor(Outlook.NameSpace session)
    {
      Session = session ?? throw new ArgumentNullException(nameof(session));
    }

    #region Public methods
    /// <summary>
    /// Starts the background thread; it runs until the process ends.
    /// </summary>
    public void Start()
    {
      new Thread(Run) { IsBackground = true, Name = nameof(OutboxBackgroundProcessor) }.Start();
    }
    #endregion

    #region Internal methods
    /// <summary>
    /// One pass over the Outbox. Items are taken from the last to the first, as each one sent
    /// leaves the folder. Returns the number of items handed to Send without an error.
    /// </summary>
    internal int ProcessOutbox()
    {
      Outlook.MAPIFolder outbox = null;
      Outlook.Items items = null;
      int sent = 0;

      try
      {
        outbox = Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);
        items = outbox.Items;

        for(int i = items.Count; i >= 1; i--)
        {
          object item = null;
          try
          {
            item = items[i];
            RedemptionSafeItem.Send(item);
            sent++;
          }
          catch(Exception exception)
          {
            LoggingUtil.LogException(exception, $"OutboxBackgroundProcessor could not send Outbox item {i}.");
          }
          finally
          {
            ComUtilities.ReleaseComObject(item);
          }
        }

        if(sent > 0)
          LoggingUtil.LogDebug($"OutboxBackgroundProcessor sent {sent} item(s) waiting in the Outbox.");
      }
      catch(Exception exception)
      {
        LoggingUtil.LogException(exception, "OutboxBackgroundProcessor could not read the Outbox.");
      }
      finally
      {
        ComUtilities.ReleaseComObject(items);
        ComUtilities.ReleaseComObject(outbox);
      }

      return sent;
    }
    #endregion

    #region Private methods
    private void Run()
    {
      while(true)
      {
        Thread.Sleep(IntervalInMilliseconds);
        ProcessOutbox();
      }
    }
    #endregion
  }
}
