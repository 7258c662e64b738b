/*
 * Codes parameter input types from TEXT 1 to INT 8, with None as 0.
 */
namespace RalteRia.Data.Types
{
    public enum eItemParam_Type_t
    {
        None = 0,
        TEXT = 1,
        LTEXT = 2,
        BOOL = 3,
        COMBO = 4,
        RADIO = 5,
        BOOL_LIST = 6,
        PASSWORD = 7,
        INT = 8
    }
}
