namespace GarbeZa.Forms {
    public class ImportCoupon {
        private string _Label1;
        private string _Color;

        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string Code { get; set; }
        public string Desc { get; set; }

        /// <summary>
        /// Label1 is built on first read and then cached, so CompanyName, Or and Select must be set
        /// before that read; later changes to them don't alter it unless the setter assigns null.
        /// For example, CompanyName "Acme", Or "or" and Select "choose" give "Acme or choose",
        /// while an empty CompanyName gives just "choose".
        /// </summary>
        public string Label1 {
            get {
                if (_Label1 == null) {
                    if (!string.IsNullOrEmpty(CompanyName)) {
                        _Label1 = string.Format("{0} {1} {2}", CompanyName, Or, Select);
                    } else {
                        _Label1 = Select;
                    }
                }
                return _Label1;
            }
            set {
                _Label1 = value;
            }
        }
        public int CouponId { get; set; }
        /// <summary>
        /// HasExtra works as a flag in Color: any nonzero value counts as having extras.
        /// </summary>
        public byte HasExtra { get; set; }
        public int Row { get; set; }
        public int ExtraId { get; set; }
        public int ExtraItemId { get; set; }
        public string ExtraDesc { get; set; }
        public string CouponTypeAsString { get; set; }
        public string Select { get; set; }
        public int CouponType { get; set; }
        public string CouponDesc { get; set; }
        public string Or { get; set; }

        /// <summary>
        /// Color becomes green only when HasExtra, CouponId and CompanyId are all nonzero and
        /// FoundVariant is true; set those before the first read, since the outcome is cached in
        /// _Color.
        /// </summary>
        public string Color {
            get {
                if (_Color == null) {
                    _Color = string.Empty;
                    if (HasExtra == 0) {
                        return null;
                    }
                    if (CouponId == 0) {
                        return null;
                    }
                    if (CompanyId == 0) {
                        return null;
                    }
                    if (!FoundVariant) {
                        return null;
                    }
                    _Color = "#00FF00";
                }
                return _Color;
            }
            set {
                _Color = value;
            }
        }
        public bool FoundVariant { get; set; }
    }
}
