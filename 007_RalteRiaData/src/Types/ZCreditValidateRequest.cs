/*
 * Carries the terminal, password and card fields of a validation request as plain string
 * properties.
 */
namespace RalteRia.Data.Types
{
    public class ZCreditValidateRequest
    {
        public string TerminalNumber { get; set; }

        public string Password { get; set; }

        public string Track2 { get; set; }

        public string CardNumber { get; set; }

        public string ExpDate_MMYY { get; set; }

    }
}
