namespace EzApi.Iface
{
    /// <summary>
    /// A credit-card gateway client (GalvaRix.CreditCard.CreditCard). Its callers use the class
    /// itself, so the interface names no members.
    /// </summary>
    public interface IEzCredit
    {
    }
}
