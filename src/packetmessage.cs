/*
 * Reassembles a message from its fragments and decodes the header. The fragments for one message
 * id fill slots in arraypacket. checkfullpacket reports when no slot is empty. createMessage then
 * joins the data in slot order and parses it. Any parse problem gives null instead of an
 * exception.
 */
using System;

namespace socketplugin {
    public class PacketMessage {
        private int IDMessage;
        private Packet[] arraypacket;

        public PacketMessage(int idmessage, Packet[] arraypacket) {
            IDMessage = idmessage;
            this.arraypacket = arraypacket;
        }

        public Packet[] getArraypacket() {
            return arraypacket;
        }

        public void setArraypacket(Packet[] arraypacket) {
            this.arraypacket = arraypacket;
        }

        /// <summary>
        /// An empty array counts as full, but createMessage still needs slot 0 to exist.
        /// </summary>
        public bool checkfullpacket() {
            for (int i = 0; i < arraypacket.Length; i++) {
                if (arraypacket[i] == null) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Concatenates the fragments in array order, so the slot index decides where each
        /// fragment's bytes go.
        /// </summary>
        public Message createMessage() {
            byte[] dataoffirstpacket = arraypacket[0].getData();
            for (byte i = 1; i < arraypacket.Length; i++) {
                byte[] datamerger = new byte[dataoffirstpacket.Length + arraypacket[i].getData().Length];
                Array.Copy(dataoffirstpacket, datamerger, dataoffirstpacket.Length);
                Array.Copy(arraypacket[i].getData(), 0, datamerger, dataoffirstpacket.Length, arraypacket[i].getData().Length);
                dataoffirstpacket = datamerger;
            }
            try {
                return getMessage(dataoffirstpacket);
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Layout: cmd (1 byte), timestamp (8), compression flag (1), ack id (4), payload length
        /// (4), payload, then an optional 4-byte secret. For example, a 10-byte payload gives 28
        /// bytes in total, or 32 with the secret.
        /// </summary>
        private Message getMessage(byte[] array) {

            try {
                int offset = 0;
                if (array.Length < offset + 1) {
                    return null;
                }

                byte cmd = array[offset];
                offset++;

                if (array.Length < offset + 1) {
                    return null;
                }

                var timestamp = new byte[8];
                for (int i = 0; i < 8; i++) {
                    timestamp[i] = array[offset];
                    offset++;
                }
                var time = myIO.bytes2Long(timestamp);

                byte quicklz = array[offset];
                offset++;

                if (array.Length < offset + 4) {
                    return null;
                }

                var ackidbytes = new byte[4];

                for (int i = 0; i < 4; i++) {
                    ackidbytes[i] = array[offset];
                    offset++;
                }

                int ackid = myIO.bytes2Int(ackidbytes);

                if (array.Length < offset + 4) {
                    return null;
                }

                var bytelength = new byte[4];
                for (int i = 0; i < 4; i++) {
                    bytelength[i] = array[offset];
                    offset++;
                }

                int length = myIO.bytes2Int(bytelength);

                // Rejects a negative length, a length above 66000, or a length longer than the
                // bytes that remain.
                if (array.Length < offset + length || length < 0 || length > 66000) {
                    return null;
                }
                var data = new byte[length];
                Buffer.BlockCopy(array, offset, data, 0, length);
                offset += length;

                // A flag of 1 means the payload is QuickLZ-compressed. A null result from
                // decompression rejects the message.
                byte[] datachuyenquicklz = quicklz == 1 ? QuickLZ.decompress(data) : data;

                if (datachuyenquicklz == null) {
                    return null;
                }

                bool issecret = false;
                var secretbytes = new byte[4];
                // The secret is present only when exactly 4 bytes remain; any other number of
                // trailing bytes is ignored and issecret stays false.
                if (offset + 4 == array.Length) {
                    issecret = true;
                    for (int i = 0; i < 4; i++) {
                        secretbytes[i] = array[offset];
                        offset++;
                    }
                }

                return new Message(cmd, datachuyenquicklz, ackid, time, IDMessage, issecret, myIO.bytes2Int(secretbytes));
            }
            catch (Exception) {
            }
            return null;
        }
    }
}
