namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// How check-ins reach the server; UserSettings.xml may give the name or the number.
    /// </summary>
    public enum ProxyType
    {
        None = 0,
        DefaultCredentialsOnly = 1,
        UrlAndByPassOnLocal = 2,
        ServerAndPortAndBypassOnLocal = 3,
        UrlAndScriptPathByPassOnLocal = 4
    }
}
