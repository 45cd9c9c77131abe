/*
 * Callback interface receiving an int score and a byte idscore.
 */
namespace socketplugin
{
    public interface getscoreListener
    {
        void donegetscore(int score,byte idscore);
       
    }
}
