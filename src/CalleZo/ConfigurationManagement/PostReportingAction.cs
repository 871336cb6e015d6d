namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// What happens to the reported item afterwards; Settings.xml may give the name or the number.
    /// </summary>
    public enum PostReportingAction
    {
        None = 0,
        DeleteCurrentMailItem = 1,
        MoveCurrentMailItemToJunkMailFolder = 2,
        PermanentlyDeleteMailItem = 3
    }
}
