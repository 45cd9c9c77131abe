/*
 * Plain holder of three public values with no logic.
 */
namespace socketplugin {
    public class ping {
        public double tc0;
        public long ts0;
        public double d0;
    }
}
