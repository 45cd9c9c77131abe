/*
 * Holds one public integer user id and nothing else.
 */
namespace socketplugin {
    public class Player {
        public int userid;
    }
}
