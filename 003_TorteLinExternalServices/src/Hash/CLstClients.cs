using EldeTro;

namespace TorteLin.External.Services.Hash
{
    /// <summary>
    /// The clients of a bookkeeping export, read through the data interface it is given.
    /// </summary>
    public class CLstClients
    {
        private BCDBInterface _DBInterface;

        public CLstClients(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }
    }
}
