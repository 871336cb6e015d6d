namespace CalleZo.Common
{
    /// <summary>
    /// Outlook's major version numbers, as the host reports them in HostMajorVersion.
    /// </summary>
    public enum OutlookVersion
    {
        OUTLOOK_2007 = 12,
        OUTLOOK_2010 = 14
    }
}
