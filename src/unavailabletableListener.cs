/*
 * Callback interface with one parameterless method, doneunavailable.
 */
namespace socketplugin
{
    public interface unavailabletableListener
    {
        void doneunavailable();
       
    }
}
