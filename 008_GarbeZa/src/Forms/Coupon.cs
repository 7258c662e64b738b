namespace GarbeZa.Forms
{
    using GalvaRix.Coupon;
    using System;

    /// <summary>
    /// Coupon line.
    /// </summary>
    public class Coupon
    {
        /// <summary>
        /// Gets or sets the i coupon id.
        /// </summary>
        /// <value>
        /// The i coupon id.
        /// </value>
        public short iCouponId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [b coupon recieved].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [b coupon recieved]; otherwise, <c>false</c>.
        /// </value>
        public bool bCouponRecieved { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string sDesc { get; set; }

        /// <summary>
        /// Gets or sets the room0 extra1.
        /// </summary>
        /// <value>
        /// The room0 extra1.
        /// </value>
        public string Room0_Extra1 { get; set; }

        /// <summary>
        /// Gets or sets the i line identifier.
        /// </summary>
        /// <value>
        /// The i line identifier.
        /// </value>
        public int iLineId { get; set; }

        /// <summary>
        /// Gets or sets the i line counter.
        /// </summary>
        /// <value>
        /// The i line counter.
        /// </value>
        public int iLineCounter { get; set; }

        /// <summary>
        /// Gets or sets the i coupon item id.
        /// </summary>
        /// <value>
        /// The i coupon item id.
        /// </value>
        public short iCouponItemId { get; set; }

        /// <summary>
        /// Gets or sets the s coupon no.
        /// </summary>
        /// <value>
        /// The s coupon no.
        /// </value>
        public string sCouponNo { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public short Index { get; set; }

        /// <summary>
        /// Gets or sets the qty.
        /// </summary>
        /// <value>
        /// The qty.
        /// </value>
        public short Qty { get; set; }

        /// <summary>
        /// Gets or sets the price.
        /// </summary>
        /// <value>
        /// The price.
        /// </value>
        public decimal Price { get; set; }

        /// <summary>
        /// Gets or sets the use.
        /// </summary>
        /// <value>
        /// The use.
        /// </value>
        public CouponUse Use { get; set; }
    }
}
