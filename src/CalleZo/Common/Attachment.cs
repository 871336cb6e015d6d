/*
 * Holds a named attachment with its content as a byte array.
 */
namespace CalleZo.Common
{
    public class Attachment
    {
        public string Name { get; set; }
        public byte[] MimeContent { get; set; }
    }
}
