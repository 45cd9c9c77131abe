/*
 * Holds one fragment's bytes together with an id and a max value. PacketMessage reads only the
 * data.
 */
namespace socketplugin {
    public class Packet {
        private byte[] data;
        private int id;
        private int max;

        /// <summary>
        /// Stores the given array reference itself, not a copy.
        /// </summary>
        public Packet(byte[] data, int id, int max) {
            this.data = data;
            this.id = id;
            this.max = max;
        }

        public byte[] getData() {
            return data;
        }

        public void setData(byte[] data) {
            this.data = data;
        }

        public int getId() {
            return id;
        }

        public void setId(int id) {
            this.id = id;
        }

        public int getMax() {
            return max;
        }

        public void setMax(int max) {
            this.max = max;
        }
    }
}
