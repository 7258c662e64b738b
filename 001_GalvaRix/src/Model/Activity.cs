/*
 * Declares an empty Activity model class with no members.
 */
using GalvaRix.Reports;

namespace GalvaRix.Model
    {
    public class Activity
        {

        }
    }
