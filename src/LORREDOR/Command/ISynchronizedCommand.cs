/*
 * Extends ICommand with IsDone, so callers can query completion separately.
 */
namespace LORREDOR.Command 
{
    public interface ISynchronizedCommand : ICommand
    {
        bool IsDone();
    }
}
