// Stand-in for the QuickLZ compression library, which no registry here serves. It keeps the two
// calls that Session and PacketMessage make, hands the work to DeflateStream and ignores the level,
// so its bytes are not wire-compatible with QuickLZ's own.
using System.IO;
using System.IO.Compression;

namespace socketplugin {
    public class QuickLZ {
        public static byte[] compress(byte[] source, int level) {
            var output = new MemoryStream();
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal)) {
                deflate.Write(source, 0, source.Length);
            }
            return output.ToArray();
        }

        public static byte[] decompress(byte[] source) {
            var output = new MemoryStream();
            using (var deflate = new DeflateStream(new MemoryStream(source), CompressionMode.Decompress)) {
                deflate.CopyTo(output);
            }
            return output.ToArray();
        }
    }
}
