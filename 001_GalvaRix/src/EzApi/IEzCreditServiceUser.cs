namespace EzApi.Iface
{
    /// <summary>
    /// The user on whose behalf EzCreditService charges cards: whether the user's terminal works
    /// with card tokens (learned on the first validation) and whether a token is required.
    /// </summary>
    public interface IEzCreditServiceUser
    {
        bool CreditTokenSupport { get; set; }
        bool NeedToken { get; }
    }
}
