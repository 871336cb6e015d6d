/*
 * Pairs an email address with a display name that defaults to empty.
 */
namespace CalleZo.Common
{
    public class EmailAddress
    {
        public string Address { get; set; }
        public string DisplayName { get; set; } = string.Empty;
    }
}
