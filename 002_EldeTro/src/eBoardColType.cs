namespace EldeTro
{
    /// <summary>
    /// Type of a spa board column (the activity type's Type). A therapist column is an activity type
    /// that is an attendant alone (eActivityType_t.Attendant).
    /// </summary>
    public enum eBoardColType
    {
        Therapist = 4
    }
}
