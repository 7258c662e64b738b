/*
 * Reservation form modes with explicit values that do not follow declaration order. For example,
 * WithNoRoom is 7 but sits between ByRoom (1) and Regular (2), and None is 99. Compare or store
 * the numbers, not the positions.
 */
namespace EldeTro
{
    public enum FormResMode_t
    {
        None = 99,
        Quick = 0,
        ByRoom = 1,
        WithNoRoom = 7,
        Regular = 2,
        LastMinute = 3,
        Delete = 4,
        Regular_Cycle = 5,
        OTH_FullSys_I = 6,
        OTH_FullSys_II = 8,
        Regular_Monthly = 9,
        CatalogInterface = 10,
        Mux = 11,
        ModifiedLinesAfter = 12,
        UpdatedAdds = 13,
        Due_Out = 14,
        New = 15,
        Query = 16,
        Normal = 17,
        MnthlyExpns = 18,
        Walkin = 19,
        Level_111 = 20,
        QuickComplex = 21,
        FrmResModeType_Editing = 22,
        Complex = 23
    }
}
