/*
 * Survey question kinds. NOTSELECTED is first, so it is the zero default.
 */
namespace GalvaRix.Survey
{
    public enum QuestionType
    {
        NOTSELECTED,
        OPEN,
        CLOSED,
        MULTIPLE,
        DECLARATIOM
    }
}
