/*
 * Section for the page element with id RegResArea, driven by the base class properties.
 */
namespace GarbeZa
{
    public class CGuiResFrmSection_RegResArea : CGuiResFrmSection
    {
        public CGuiResFrmSection_RegResArea(frmOrder a_frmOrder) : base()
        {
            _frmOrder = a_frmOrder;
            _sElementId = "RegResArea";
        }
    }
}
