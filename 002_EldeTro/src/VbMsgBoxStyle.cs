namespace EldeTro
{
    /// <summary>
    /// Message box buttons and icon, with Visual Basic's MsgBoxStyle values.
    /// </summary>
    public enum VbMsgBoxStyle
    {
        OkOnly = 0,
        YesNo = 4,
        Critical = 16,
        Question = 32,
        Exclamation = 48,
        Information = 64
    }
}
