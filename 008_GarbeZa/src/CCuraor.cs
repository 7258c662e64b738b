/*
 * Counts nested busy requests on one form, showing the wait cursor only while at least one request
 * is open.
 */
using System.Windows.Forms;

//*************************************************************************************  CLASS: CCuraor
namespace GarbeZa
{
  public class CCuraor
  {
    // Constructor
    public CCuraor(Form a_Form)
    {
      _F = a_Form;
    }

    // Public properties
    public Cursor Value
    {
      set
      {
        // Default closes one request, floored at zero; any other cursor opens one, so two opens
        // and one Default still show waiting.
        if (value == Cursors.Default)
        {
          _iCounter--;
          if (_iCounter < 0)
          {
            _iCounter = 0;
          }

          if (_iCounter == 0)
          {
            _F.Cursor = Cursors.Default;
          }
        }
        else
        {
          _iCounter++;
          if (_iCounter == 1)
          {
            _F.Cursor = Cursors.WaitCursor;
          }
        }
      }
    }

    // Private fields
    private Form _F;
    private int _iCounter;
  }
}
