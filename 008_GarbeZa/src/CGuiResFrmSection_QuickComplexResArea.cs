/*
 * Binds the base section properties to the page element with id QuickComplexResArea.
 */
namespace GarbeZa
{
    public class CGuiResFrmSection_QuickComplexResArea : CGuiResFrmSection
    {
        public CGuiResFrmSection_QuickComplexResArea(frmOrder a_frmOrder) : base()
        {
            _frmOrder = a_frmOrder;
            _sElementId = "QuickComplexResArea";
        }
    }
}
