/*
 * Callback interface with two methods, each taking two ints s1 and s2.
 */
namespace socketplugin
{
    public interface gameoverListener
    {
        void donewinlose(string deviceid,int s1,int s2);
        void donedraw(int s1, int s2);
    }
}
