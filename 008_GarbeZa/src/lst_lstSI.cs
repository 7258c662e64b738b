/*
 * Holds a start date, a night count and a private untyped list that the constructor creates empty.
 */
using System;
using System.Collections;
//*************************************************************************************  CLASS: lst_lstSI
namespace GarbeZa
{
  public class lst_lstSI
  {
    public DateTime dtStart;
    public short iNights;
    private ArrayList lstSI;

    public lst_lstSI()
    {
      lstSI = new ArrayList();
    }
  }
}
