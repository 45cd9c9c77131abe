/*
 * Big-endian serialisation of primitives into and out of a Message's BufferData. Each write calls
 * ensureAvail first, and each read advances the buffer's shared cursor. Values must therefore be
 * read in exactly the order they were written. Strings and arrays carry a 2-byte length prefix, so
 * lengths above 32767 do not fit the short.
 */
using System;
using System.Text;

namespace socketplugin {
    public class myIO {
        public myIO() {
        }

        public static byte readByte(Message message) {
            return message.getBuffer().readByte();
        }

        /// <summary>
        /// Shifts in one byte at a time, high byte first; for example, 0x01, 0x2C gives 300.
        /// </summary>
        public static short readShort(Message message) {
            short value = 0;
            for (int i = 0; i < 2; i++) {
                value <<= 8;
                value = (short)(value | 0xff & message.getBuffer().readByte());
            }
            return value;
        }

        /// <summary>
        /// Reads back the short length prefix that write puts in front of raw bytes.
        /// </summary>
        public static byte[] readBytes(Message message) {
            int len = readShort(message);
            return message.getBuffer().readBytes(len);
        }

        public static long readLong(Message message) {
            long l = 0L;
            for (int i = 0; i < 8; i++) {
                l <<= 8;
                l |= 0xffL & message.getBuffer().readByte();
            }
            return l;
        }

        /// <summary>
        /// Reads 8 bytes as a long, then reinterprets those bits as a double, the inverse of
        /// writeDouble.
        /// </summary>
        public static double readDouble(Message message) {
            long l = 0L;
            for (int i = 0; i < 8; i++) {
                l <<= 8;
                l |= 0xffL & message.getBuffer().readByte();
            }
            return BitConverter.Int64BitsToDouble(l);
        }

        public static int readInt(Message message) {
            int i = 0;
            for (int j = 0; j < 4; j++) {
                i <<= 8;
                i |= 0xff & message.getBuffer().readByte();
            }
            return i;
        }

        public static bool readBoolean(Message message) {
            return message.getBuffer().readByte() == 1;
        }

        public static char readChar(Message message) {
            return (char)readShort(message);
        }

        /// <summary>
        /// Each character is one UTF-16 code unit stored as 2 bytes. A prefix read as negative
        /// makes the StringBuilder constructor throw.
        /// </summary>
        public static string readString(Message message) {
            short i = readShort(message);
            StringBuilder stringbuffer = new StringBuilder(i);
            for (int j = 0; j < i; j++) {
                stringbuffer.Append(readChar(message));
            }
            return stringbuffer.ToString();
        }

        public static String[] readArrayString(Message message) {
            short i = readShort(message);
            var values = new String[i];
            for (int j = 0; j < i; j++) {
                values[j] = readString(message);
            }
            return values;
        }

        public static int[] readArrayInt(Message message) {
            short i = readShort(message);
            var values = new int[i];
            for (int j = 0; j < i; j++) {
                values[j] = readInt(message);
            }
            return values;
        }

        /// <summary>
        /// Each element is widened from a byte, so values come back in the range 0 to 255.
        /// writeArrayByte keeps only the low 8 bits of each int.
        /// </summary>
        public static int[] readArrayByte(Message message) {
            short i = readShort(message);
            var values = new int[i];
            for (int j = 0; j < i; j++) {
                values[j] = readByte(message);
            }
            return values;
        }

        public static void writeArrayInt(int[] values, Message message) {
            writeShort((short)values.Length, message);
            for (int i = 0; i < values.Length; i++) {
                writeInt(values[i], message);
            }
        }

        public static void writeArrayByte(int[] values, Message message) {
            writeShort((short)values.Length, message);
            for (int i = 0; i < values.Length; i++) {
                writeByte(values[i], message);
            }
        }

        /// <summary>
        /// Reserves room for the 2-byte length and the payload up front, so the writes that follow
        /// do not reallocate again.
        /// </summary>
        public static void write(byte[] data, int offset, int count, Message message) {
            message.getBuffer().ensureAvail(count + 2);
            writeShort(count, message);
            message.getBuffer().writeBytes(data, offset, count);
        }

        /// <summary>
        /// Only the low 8 bits of i are stored; for example, 300 is written as 44.
        /// </summary>
        public static void writeByte(int i, Message message) {
            message.getBuffer().ensureAvail(1);
            message.getBuffer().writeByte((byte)i);
        }

        public static void writeBoolean(bool flag, Message message) {
            message.getBuffer().ensureAvail(1);
            if (flag) {
                message.getBuffer().writeByte(1);
            }
            else {
                message.getBuffer().writeByte(0);
            }
        }

        public static void writeInt(int i, Message message) {
            message.getBuffer().ensureAvail(4);
            for (int j = 3; j >= 0; j--) {
                message.getBuffer().writeByte((byte)(i >> (j * 8)));
            }
        }

        public static void writeShort(short value, Message message) {
            message.getBuffer().ensureAvail(2);
            for (int i = 1; i >= 0; i--) {
                message.getBuffer().writeByte((byte)(value >> (i * 8)));
            }
        }

        public static void writeShort(int i, Message message) {
            writeShort((short)i, message);
        }

        public static void writeLong(long l, Message message) {
            message.getBuffer().ensureAvail(8);
            for (int i = 7; i >= 0; i--) {
                message.getBuffer().writeByte((byte)(l >> (i * 8)));
            }
        }

        public static void writeDouble(double d, Message message) {
            writeLong(BitConverter.DoubleToInt64Bits(d), message);
        }

        public static void writeChar(char c, Message message) {
            writeShort(c, message);
        }

        /// <summary>
        /// A null string is written as a zero-length string, so the reader gets an empty string
        /// back.
        /// </summary>
        public static void writeString(string s, Message message) {
            if (s == null) {
                s = "";
            }
            var bufferdata = message.getBuffer();
            int i = s.Length;
            // Reserves all the space in one step before the length prefix and the characters are
            // written.
            bufferdata.ensureAvail(4 + 2 * i);
            writeShort((short)i, message);
            for (int j = 0; j < i; j++) {
                writeShort(s[j], message);
            }
        }

        public static void writeArrayString(String[] values, Message message) {
            writeShort((short)values.Length, message);
            for (int i = 0; i < values.Length; i++) {
                writeString(values[i], message);
            }
        }

        /// <summary>
        /// Fills from the last index back, so the lowest byte ends up at index 3; bytes2Int
        /// reverses this.
        /// </summary>
        public static byte[] int2Bytes(int i) {
            var bytes = new byte[4];
            for (int j = 3; j >= 0; j--) {
                bytes[j] = (byte)(i);
                i >>= 8;
            }
            return bytes;
        }

        /// <summary>
        /// Needs at least 4 bytes and reads only the first 4, most significant byte first.
        /// </summary>
        public static int bytes2Int(byte[] bytes) {
            int i = 0;
            for (int j = 0; j < 4; j++) {
                i <<= 8;
                i |= 0xff & bytes[j];
            }
            return i;
        }

        public static long bytes2Long(byte[] bytes) {
            long l = 0L;
            for (int i = 0; i < 8; i++) {
                l <<= 8;
                l |= 0xffL & bytes[i];
            }
            return l;
        }
    }
}
