/*
 * Holds four settable values for a contact request: item id, name, phone and message.
 */
namespace RalteRia.Data.Entity
{
    public class ContactUs
    {
        public short ItemId { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Message { get; set; }
    }
}
