/*
 * Binds the order form's ByRooms_And_Group_ResAreaHeader element to its form section.
 */
namespace GarbeZa
{
    public class CGuiResFrmSection_ByRooms_And_Group_ResAreaHeader : CGuiResFrmSection
    {
        public CGuiResFrmSection_ByRooms_And_Group_ResAreaHeader(frmOrder a_frmOrder) : base()
        {
            _frmOrder = a_frmOrder;
            _sElementId = "ByRooms_And_Group_ResAreaHeader";
        }
    }
}
