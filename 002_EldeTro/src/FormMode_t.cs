/*
 * Three form states: inserting a new record, editing one, or viewing read-only.
 */
namespace EldeTro
{
    public enum FormMode_t
    {
        InsertMode,
        EditMode,
        ReadOnly
    }
}
