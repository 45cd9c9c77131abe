/*
 * Callback interface receiving an item byte and a double heath.
 */
namespace socketplugin
{
    public interface usingitemsupportenemyListener
    {
        void doneusingitemsupportenemy(byte item,double heath);
    }
}
