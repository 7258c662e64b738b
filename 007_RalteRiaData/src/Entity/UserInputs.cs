/*
 * Defines action and field kinds for user inputs, numbered from 1 so that 0 matches no member.
 */
using Newtonsoft.Json;

namespace RalteRia.Data.Entity
{
    public enum UserFieldActionType
    {
        Focus = 1,
        Alert = 2,
        ClearCredit = 3
    }
    public enum UserFieldType
    {
        ChequeDate = 1,
        Desc = 2
    }
}
