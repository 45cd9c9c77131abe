/*
 * Carries one protocol message: a command byte, a BufferData payload and header values. Outgoing
 * messages start with an empty buffer that myIO writes into. Received messages wrap
 * already-decoded bytes, with the buffer cursor at 0 for myIO to read from.
 */
namespace socketplugin {
    public class Message {
        private byte command_action;
        public byte quicklz;
        private byte[] idack;
        private byte[] btimestamp;
        public int ID;
        public int IDmessage;
        public bool bsecret;
        public int idsecret;
        public long timestamp;
        private BufferData buffer_data;

        public Message(byte cmd) {
            command_action = cmd;
            buffer_data = new BufferData();
        }

        /// <summary>
        /// Keeps the id and also caches it as 4 big-endian bytes; for example, 0x01020304 becomes
        /// {1,2,3,4}.
        /// </summary>
        public void setIDAck(int id) {
            ID = id;
            idack = new byte[4];
            int count = 0;
            for (int i = 3; i >= 0; i--) {
                idack[count] = (byte)(id >> i * 8);
                count++;
            }
        }

        /// <summary>
        /// The same big-endian encoding over 8 bytes, with the highest byte first.
        /// </summary>
        public void setTimestamp(long time) {
            timestamp = time;
            btimestamp = new byte[8];
            int count = 0;
            for (int i = 7; i >= 0; i--) {
                btimestamp[count] = (byte)(time >> i * 8);
                count++;
            }
        }

        /// <summary>
        /// Receive-side constructor. It sets ID, IDmessage, timestamp and the secret fields
        /// directly, but leaves the idack and btimestamp byte arrays null.
        /// </summary>
        public Message(byte cmd, byte[] data, int ack, long time, int idmessage, bool isecret, int idsecret) {
            timestamp = time;
            ID = ack;
            IDmessage = idmessage;
            bsecret = isecret;
            this.idsecret = idsecret;
            command_action = cmd;
            buffer_data = new BufferData(data);
        }

        public BufferData getBuffer() {
            return buffer_data;
        }

        public void setBuffer(BufferData bufferdata) {
            buffer_data = bufferdata;
        }

        public byte getCmd() {
            return command_action;
        }

        public byte[] getIDAack() {
            return idack;
        }
        public byte[] getTimestamp() {
            return btimestamp;
        }

        protected void setCmd(byte cmd) {
            command_action = cmd;
        }
    }
}
