/*
 * Groups the order form's page sections under named fields, so callers show, hide or disable an
 * area through one object. All four sections are built in the constructor around the same form
 * instance.
 */
namespace GarbeZa
{
    public class CResFrm_GuiAreas
    {
        private frmOrder _frmOrder;

        public CGuiResFrmSection_ResExtras ResExtras;
        public CGuiResFrmSection_RegResArea RegResArea;
        public CGuiResFrmSection_QuickComplexResArea QuickComplexResArea;
        public CGuiResFrmSection_ByRooms_And_Group_ResAreaHeader ByRooms_And_Group_ResAreaHeader;

        public CResFrm_GuiAreas(frmOrder a_frmOrder)
        {
            _frmOrder = a_frmOrder;
            // Sections are created eagerly here, so each field is non-null once construction
            // finishes.
            ResExtras = new CGuiResFrmSection_ResExtras(_frmOrder);
            RegResArea = new CGuiResFrmSection_RegResArea(_frmOrder);
            QuickComplexResArea = new CGuiResFrmSection_QuickComplexResArea(_frmOrder);
            ByRooms_And_Group_ResAreaHeader = new CGuiResFrmSection_ByRooms_And_Group_ResAreaHeader(_frmOrder);
        }
    }
}
