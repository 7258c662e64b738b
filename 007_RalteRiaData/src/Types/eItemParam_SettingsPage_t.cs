/*
 * Numbers settings pages 1 to 9 and invoice pages 20 to 23, leaving 10 to 19 unassigned. None is
 * 0.
 */
namespace RalteRia.Data.Types
{
    public enum eItemParam_SettingsPage_t
    {
        None = 0,
        Printers = 1,
        Res = 2,
        Rpts = 3,
        Vendors = 4,
        SystemProperties = 5,
        Restaurant = 6,
        CashRegister = 7,
        Permissions = 8,
        CRM = 9,
        Invoice_General = 20,
        Invoice_policy = 21,
        Invoice_Display = 22,
        Invoice_Document_Numbering = 23

    }
}
