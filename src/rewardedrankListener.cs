/*
 * Callback interface whose one method receives a byte id.
 */
namespace socketplugin
{
    public interface rewardedrankListener
    {
        void donerewardedrank(byte id);
       
    }
}
