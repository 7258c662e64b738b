using System;

namespace MidaLia
{
/// <summary>
/// One add-on entry of a dynamic coupon; all fields are public and set directly by callers.
/// </summary>
public class CDynamicCouponExtra
{
public Int16 iExtraItemId = 0;			// the itemld in modf table, is the key in extra list of a item
public int iIndex = 0;					// the index of the key in the itemlist
/// <summary>
/// Only field without an initializer, so it defaults to 0.
/// </summary>
public Int16 iExtraId;					// the id in extra table ( the group id)
public int iQty = 0;
public bool bIsPackageHeader = false;	// if the extra is header of the package
public bool bIsPackageLine= false;		// if the extra is line of the package
public bool bPackageWithLina = false;   // if package has a line in the extra list
}

}
