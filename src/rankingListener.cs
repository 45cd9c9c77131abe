/*
 * Callback interface with one parameterless method, doneranking.
 */
namespace socketplugin
{
    public interface rankingListener
    {
        void doneranking();
       
    }
}
