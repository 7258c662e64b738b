//*************************************************************************************  CLASS: CFalseAlarm
namespace GarbeZa
{
  public class CFalseAlarm
  {
    // Public properties
    public bool IsOn
    {
      get
      {
        return _iCounter > 0;
      }

      // Setting true adds one and false removes one without going below zero, so true, false,
      // false, true leaves the count at 1 and IsOn true.
      set
      {
        if (value)
        {
          _iCounter++;
        }
        else
        {
          _iCounter--;
          if (_iCounter < 0)
          {
            _iCounter = 0;
          }
        }
      }
    }

    // Private fields
    private int _iCounter;
  }
}
