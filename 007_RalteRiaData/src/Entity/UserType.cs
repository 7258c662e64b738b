/*
 * Gives three user types the explicit values 0, 1 and 2.
 */
namespace RalteRia.Data.Entity
{
    public enum UserType
    {
        HP = 0,
        TP = 1,
        US = 2,
    }
}
