namespace CalleZo.ReportSuspiciousEmail.ProcessingManager
{
    /// <summary>
    /// Reports the current item to the security team as a suspicious email.
    /// </summary>
    public interface ISuspiciousEmailProcessor
    {
        void ProcessSuspiciousEmail();
    }
}
