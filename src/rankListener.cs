/*
 * Callback interface with one parameterless method, donerank.
 */
namespace socketplugin
{
    public interface rankListener
    {
        void donerank();
       
    }
}
