/*
 * Returns the smallest common multiple of two counts, replaced by iMaximum when above 5, or the
 * other number when one is zero.
 */
namespace MidaLia
{
    public static class MyMath
    {
        public static int GetMinCommonGround(int a, int b, int iMaximum)
        {
            if (a != 0 && b != 0)
            {
                int iBigger, iSmaller;
                if (a > b)
                {
                    iBigger = a;
                    iSmaller = b;
                }
                else
                {
                    iBigger = b;
                    iSmaller = a;
                }

                // Tries multiples of the bigger number: 4 and 6 reaches 6 * 2 = 12, which is above
                // 5, so iMaximum is returned.
                for (int iMultiplier = 1; iMultiplier < iSmaller; iMultiplier++)
                {
                    if (iBigger * iMultiplier % iSmaller == 0)
                    {
                        if (iMultiplier * iBigger > 5)
                        {
                            return iMaximum;
                        }
                        return iMultiplier * iBigger;
                    }
                }

                // No multiplier below the smaller number fits, so the product is used: 2 and 3
                // gives 6, above 5, so iMaximum.
                if (iBigger * iSmaller > 5)
                {
                    return iMaximum;
                }
                return iBigger * iSmaller;
            }

            if (a == 0)
            {
                return b;
            }
            return a;
        }
    }
}
