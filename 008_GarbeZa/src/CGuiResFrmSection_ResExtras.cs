/*
 * Binds the order form's ResExtras element to its form section.
 */
namespace GarbeZa
{
    public class CGuiResFrmSection_ResExtras : CGuiResFrmSection
    {
        public CGuiResFrmSection_ResExtras(frmOrder a_frmOrder) : base()
        {
            _frmOrder = a_frmOrder;
            _sElementId = "ResExtras";
        }
    }
}
