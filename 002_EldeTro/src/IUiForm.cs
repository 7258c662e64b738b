/*
 * Form callbacks for progress updates and for a finished table replication.
 */
namespace EldeTro
{
    public interface IUiForm
    {
        void OnProgress();
        void OnTableReplDone(TableReplicationEventArgs Args);
    }
}
