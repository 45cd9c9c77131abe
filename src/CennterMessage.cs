/*
 * Builds outgoing requests: each method makes a Message with a command byte, appends fields in a
 * fixed order through myIO, and hands it to ShareNetWork.session.sendMessageUDP with the argument
 * 1. The byte layout exists only in that write order, so it has to match what the receiver reads
 * field by field. Methods that expect a reply first store their listener on session.itsMessenger,
 * and Messenger later routes the reply to it.
 */
namespace socketplugin {
    public class CennterMessage {
        /// <summary>
        /// Stores the connection listener before ConnectUDP runs, so the listener is already in
        /// place for anything the connect reports.
        /// </summary>
        public void callinitialize(connectListener con) {
            ShareNetWork.session.setConnListener(con);
            ShareNetWork.session.ConnectUDP(true);
        }

        /// <summary>
        /// Command 1. The login listener is registered before sending; Messenger calls it when a
        /// command-3 message (online counts) arrives.
        /// </summary>
        public void calllogin(loginListenner log, string modeldevice, string name, int weaponid, int hatid, int winrate, int winstreak, string countrycode) {
            ShareNetWork.session.itsMessenger.setloginListenner(log);
            Message message = new Message(1);
            myIO.writeString(modeldevice, message);
            myIO.writeString(name, message);
            myIO.writeInt(weaponid, message);
            myIO.writeInt(hatid, message);
            myIO.writeInt(winrate, message);
            myIO.writeInt(winstreak, message);
            myIO.writeString(countrycode, message);
            // Every request here goes through the same UDP send with 1 as its second argument.
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        public void changename(string name, string modeldevice) {
            Message message = new Message(12);
            myIO.writeString(modeldevice, message);
            myIO.writeString(name, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        public void calllogout(string modeldevice) {
            Message message = new Message(2);
            myIO.writeString(modeldevice, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        /// <summary>
        /// Command 10. The layout is string, int, int, long, byte, int, int; the match id byte sits
        /// between the coins and the weapon id.
        /// </summary>
        public void calljoinmatch(seachmatchListener seach, string modeldevice, byte id, int winrate, int winstreak, long coins, int weaponid, int hatid) {
            ShareNetWork.session.itsMessenger.setSeachMatchListener(seach);
            Message message = new Message(10);
            myIO.writeString(modeldevice, message);
            myIO.writeInt(winrate, message);
            myIO.writeInt(winstreak, message);
            myIO.writeLong(coins, message);
            myIO.writeByte(id, message);
            myIO.writeInt(weaponid, message);
            myIO.writeInt(hatid, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        public void callleavematch(string modeldevice, byte id) {
            Message message = new Message(11);
            myIO.writeString(modeldevice, message);
            myIO.writeByte(id, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        public void callputscore(string modeldevice, int score, byte idscore) {
            Message message = new Message(50);
            myIO.writeString(modeldevice, message);
            myIO.writeInt(score, message);
            myIO.writeByte(idscore, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        /// <summary>
        /// Command 51 sends the item byte before the health double; Messenger reads incoming
        /// command 51 in that same order.
        /// </summary>
        public void callusingitem(string modeldevice, byte item, double heath) {
            Message message = new Message(51);
            myIO.writeString(modeldevice, message);
            myIO.writeByte(item, message);
            myIO.writeDouble(heath, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        /// <summary>
        /// Command 52 sends the health before the damage id, the reverse of callusingitem; incoming
        /// command 52 is read double first as well.
        /// </summary>
        public void callbehit(string modeldevice, byte iddamage, double heath) {
            Message message = new Message(52);
            myIO.writeString(modeldevice, message);
            myIO.writeDouble(heath, message);
            myIO.writeByte(iddamage, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }

        public void callchat(string modeldevice, string text) {
            Message message = new Message(53);
            myIO.writeString(modeldevice, message);
            myIO.writeString(text, message);
            ShareNetWork.session.sendMessageUDP(message, 1);
        }
    }
}
