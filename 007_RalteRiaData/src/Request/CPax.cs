/*
 * Guest counts for one requested room: adults, children and infants, as public fields.
 */
namespace RalteRia.Data.Request
{
    public class CPax
    {
        public short iAdults;

        public short iChilds;

        public short iInfants;
    }
}
