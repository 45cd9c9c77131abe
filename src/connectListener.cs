/*
 * Callback interface; Session calls doneconnect after each handled datagram.
 */
namespace socketplugin
{
    public interface connectListener
    {
        void doneconnect();
    }
}
