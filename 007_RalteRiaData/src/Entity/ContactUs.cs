namespace RalteRia.Data.Entity
{
    public class ContactUs
    {
    }
}
