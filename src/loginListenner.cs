/*
 * Callback interface with one parameterless method, donelogin.
 */
namespace socketplugin
{
    public interface loginListenner
    {
        void donelogin();
        
       
    }
}
