/*
 * Declares a board class that inherits all behavior from bxAttractionsBoard and adds no members.
 */
using EldeTro.Cache;

namespace MidaLia.MyClasses
{
    public class CAttractionsBoard_InMemoryList_Line : bxAttractionsBoard
    {
    }
}
