/*
 * Holds a fixed-menu setup and converts it to one delimited string and back. CFixedMenuSettings
 * joins its dishes with '#'. Each CFixedMenuDish writes its type, its alternatives joined by '^',
 * its special extras and two line ids, all separated by '*'. The extras are id!price pairs joined
 * by '^'. Each FromString reads by position what the matching ToString writes, so a separator
 * changed in one must change in both.
 */
using System;
using System.Collections;

using System.Windows.Forms;

using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
  /// <summary>
  /// מחלקת בסיס - מחיר מיוחד לתוספת על מנה
  /// </summary>
  public class CSpecialExtraPrice
  {
    public short iExtraId;
    public decimal cPrice;

    public override string ToString()
    {
      // For example, id 3 with price 12.5 gives "3!12.5"; both this conversion and
      // Convert.ToDecimal in FromString use the current culture.
      return iExtraId.ToString() + "!" + cPrice.ToString();
    }

    public void FromString(string sValue)
    {
      string[] aValues = sValue.Split(System.Convert.ToChar("!"));
      iExtraId = System.Convert.ToInt16(aValues[0]);
      cPrice = System.Convert.ToDecimal(aValues[1]);
    }
  }
   
  /// <summary>
  /// מחלקת בסיס - רשימה של תוספות ומחירים מיוחדים למנה בתפריט מקובע
  /// </summary>
  public class CFixedMenuDishSpecialExtras
  {
    /// <summary>
    /// מחיקת התוספות והמחירים המיוחדים
    /// </summary>
    public void Clear()
    {
      lstSpecialExtras.Clear();
    }

    /// <summary>
    /// הפיכת המחלקה למחרוזת
    /// מבנה: IExtraId!Price^IExtraId!Price^...^IExtraId!Price
    /// </summary>
    public override string ToString()
    {
      string sRetVal = "";
      for (int i = 0; i < lstSpecialExtras.Count; i++)
      {
        if (i > 0)
          sRetVal += "^";
        sRetVal += ((CSpecialExtraPrice)(lstSpecialExtras[i])).ToString();
      }
      return sRetVal;
    }

    /// <summary>
    /// יצירת המחלקה מתוך מחרוזת
    /// מבנה: IExtraId!Price^IExtraId!Price^...^IExtraId!Price
    /// </summary>
    public void FromString(string sValue)
    {
      // This adds to the existing list without clearing it and skips empty segments, so an empty
      // string adds nothing.
      string[] aValues = sValue.Split(System.Convert.ToChar("^"));
      for (int i = 0; i < aValues.Length; i++)
      {
        if (aValues[i].Length > 0)
        {
          CSpecialExtraPrice oExtraPrice = new CSpecialExtraPrice();
          oExtraPrice.FromString(aValues[i]);
          lstSpecialExtras.Add(oExtraPrice);
        }
      }
    }


    public ArrayList lstSpecialExtras = new ArrayList();
  }

  /// <summary>
  /// מחלקת בסיס - מנה בודדת (או קטגוריה או תפריט) בתפריט מקובע
  /// </summary>
  public class CFixedMenuDish 
  {
    public eRefType_t eRefType_Extra_Or_Dept = eRefType_t.MenuCateg;

    /// <summary>
    /// רשימת החלופות - תוספות או מנות, לפי eRefType_Extra_Or_Dept
    /// </summary>
    public ArrayList lst_Or_Dishes = new ArrayList();

    public CFixedMenuDishSpecialExtras SpecialExtras;
    public int iReservationsLineId;
    public int iAddsLineId;

    /// <summary>
    /// For example, type 2 with alternatives "5" and "7", no extras and line ids 0 gives
    /// "2*5^7**0*0". Any exception while building returns an empty string.
    /// </summary>
    public override string ToString()
    {
      string sRetVal = "";
      try
      {

        sRetVal += ((int)eRefType_Extra_Or_Dept).ToString();
        sRetVal += "*";

        for (int i = 0; i < lst_Or_Dishes.Count; i++)
        {
          if (i > 0)
          {
            sRetVal += "^";
          }
          // Each alternative is written through its own ToString; after FromString the
          // alternatives are plain strings.
          sRetVal += lst_Or_Dishes[i].ToString();
        }
        sRetVal += "*";

        if (SpecialExtras != null)
          sRetVal += SpecialExtras.ToString();

        sRetVal += "*";
        sRetVal += iReservationsLineId.ToString();
        sRetVal += "*";
        sRetVal += iAddsLineId.ToString();
        
      }
      catch
      {
        sRetVal = "";
      }
      return sRetVal;
    }

    public void FromString(string sValue)
    {
      try
      {
        string[] aValues = sValue.Split(System.Convert.ToChar("*"));
        eRefType_Extra_Or_Dept = (eRefType_t)System.Convert.ToInt32(aValues[0]);

        lst_Or_Dishes.Clear();
        // Empty segments are dropped, so "2***0*0" yields a dish with no alternatives.
        string[] bValue = aValues[1].Split(System.Convert.ToChar("^"));
        for (int i = 0; i < bValue.Length; i++)
        {
          if (bValue[i].Length > 0)
          {
            lst_Or_Dishes.Add(bValue[i]);
          }
        }
        //צירוף תוספות ומחירים מיוחדים למנה
        if ((aValues.Length > 2) && (aValues[2].Length > 0))
        {
          // Extras are read only when a third part exists and is non-empty, so shorter strings are
          // still accepted.
          SpecialExtras = new CFixedMenuDishSpecialExtras();
          SpecialExtras.FromString(aValues[2]);
        }

        //הוספת מספר שורת הקצאה ומספר שורת תוספת
        if (aValues.Length > 3)
        {
          // Line ids are read only when more than three parts exist. Any exception leaves the
          // values parsed so far in place.
          iReservationsLineId = System.Convert.ToInt32(aValues[3]);
          iAddsLineId = System.Convert.ToInt32(aValues[4]);
        }
        
      }
      catch { }
    }

  }

 
  /// <summary>
  /// מחלקת בסיס - הגדרות של התפריט המקובע
  /// </summary>
  public class CFixedMenuSettings
  {
    public ArrayList lstDishes = new ArrayList();

    public override string ToString()
    {
      CFixedMenuDish cFixedMenuDish;
      string sRetVal = "";

      for (int i = 0; i < lstDishes.Count; i++)
      {
        cFixedMenuDish = (CFixedMenuDish)lstDishes[i];
        // Null entries are skipped without leaving an empty '#' slot.
        if (cFixedMenuDish != null)
        {
          if (sRetVal.Length > 0)
          {
            sRetVal += "#";
          }
          sRetVal += cFixedMenuDish.ToString();
        }
      }
      return sRetVal;
    }

    public void FromString(string sValue)
    {
      lstDishes.Clear();
      string[] aValues = sValue.Split(System.Convert.ToChar("#"));
      for (int i = 0; i < aValues.Length; i++)
      {
        CFixedMenuDish oFixedMenuDish = new CFixedMenuDish();
        oFixedMenuDish.FromString(aValues[i]);
        {
          // Dishes without any alternative are discarded, which also drops empty or unparseable
          // segments.
          if (oFixedMenuDish.lst_Or_Dishes.Count > 0)
          {
            lstDishes.Add(oFixedMenuDish);
          }
        }
      }
    }

    public void Clear()
    {
      // Each dish's alternative list is emptied before the list itself is cleared, so any other
      // reference to these dish objects sees them emptied too.
      for (int i = 0; i < lstDishes.Count; i++)
      {
        ((CFixedMenuDish)(lstDishes[i])).lst_Or_Dishes.Clear();
      }
      lstDishes.Clear();
    }
  }
}
