/*
 * Callback interface receiving a double heath and a byte iddamage.
 */
namespace socketplugin
{
    public interface behitListener
    {
        void donebehit(double heath,byte iddamage);
    }
}
