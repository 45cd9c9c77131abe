/*
 * Drives a Session from a 200-millisecond System.Threading.Timer: it checks link health, resends
 * unacknowledged messages and enforces per-command timeouts. Every 4 seconds, while the shared
 * session is not paused and the link is in state 2 or 3, it adds one to the send counter and sends
 * command 105 in state 3. On that tick it also reconnects or marks the link failed, based on the
 * counter gap and the time since the previous such tick. On every tick it resends and expires
 * acked messages under the lack lock, then disconnects if any waiting command has timed out.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace socketplugin
{
    public class TimerSession
    {
        private Timer timersession;
        private Session session;
        private double mstimer = 0;
        public double mtimeout105 = 0;
        #region Constructors

        public TimerSession(Session session)
        {
            this.session = session;
            this.mtimeout105 = 0;
        }

        #endregion

        #region Destructors

        /// <summary>
        /// The finalizer disposes the timer if it is still running.
        /// </summary>
        ~TimerSession()
        {
            DisableTimer();
        }

        #endregion

        #region Timer Methods

        public void StartTimer()
        {
            if (timersession == null)
            {
                timersession = new Timer(threadtimersession, null, 200, 200);
            }

        }

        private void threadtimersession(object source)
        {
            // The pause flag is read from ShareNetWork.session, while everything else uses the
            // session passed to the constructor.
            if ((DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds - mstimer >= 4000 && !ShareNetWork.session.ispause)
            {
                mstimer = (DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds;
                if (session.iconnectudp == 2 || session.iconnectudp == 3)
                {
                    // While replies do not raise numbreceiveudp105, the gap grows by one per
                    // 4-second tick: reconnects are tried at gaps 2, 4 and 6, and at 9 the link is
                    // marked failed.
                    if (session.numbsendudp105 - session.numbreceiveudp105 == 2 || session.numbsendudp105 - session.numbreceiveudp105 == 4 || session.numbsendudp105 - session.numbreceiveudp105 == 6)
                    {
                        //reconnect
                        if (session.iconnectudp != 1)
                        {
                            session.ConnectUDP(false);
                        }
                    }
                    if (session.numbsendudp105 - session.numbreceiveudp105 > 8)
                        session.iconnectudp = 4;

                    // mtimeout105 holds the time of the previous qualifying tick. More than 8000
                    // ms since then marks failure, and 0, set by ConnectUDP, skips the check.
                    if (mtimeout105 > 0)///neu = 0 la chua nhan duoc cai nao
                        if ((DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds - mtimeout105 > 8000)
                        {
                            session.iconnectudp = 4;
                        }
                    mtimeout105 = (DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds;

                    session.numbsendudp105++;
                    session.timesendmessage105 = mstimer;
                    if (session.iconnectudp == 3)
                    {
                        // Payload: local milliseconds since the reference time as a double, then
                        // the player's userid. It is sent without an ack.
                        Message message = new Message(105);
                        myIO.writeDouble((DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds, message);
                        myIO.writeInt(ShareNetWork.player.userid, message);
                        session.sendMessageUDP(message, 0);
                    }

                }
            }


            // Resends use ack -1, so sendMessageUDP neither assigns a new ID nor adds to lack
            // during enumeration, and its own lock on lack is reentrant on this thread. Entries
            // first sent 24 seconds or more ago are queued in lidtimeout instead.
            lock (session.lack)
            foreach (Ack ack in session.lack.Values)
            {
                if ((DateTime.Now - ack.time).TotalSeconds > 1)
                {
                    ack.time = DateTime.Now;
                    if ((DateTime.Now - ack.timemain).TotalSeconds < 24)
                        session.sendMessageUDP(ack.message, -1);
                    else
                    { session.lidtimeout.Add(ack.ID);
                    }
                }
            }
            // Removal waits until after the foreach, because changing a Dictionary while
            // enumerating it throws.
            lock (session.lack)
            while (session.lidtimeout.Count > 0)
            {
                int id = session.lidtimeout[0];
                session.lidtimeout.RemoveAt(0);
                session.lack.Remove(id);
            }
            //kiem tra thoi gian message dac biet co timeout hay khong
            for (int i = 0; i < session.limessagechecktimeout.Count; i++)
            {
                
                // A single expired entry clears them all and closes the socket.
                if ((DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds - session.limessagechecktimeout[i].timesent > session.limessagechecktimeout[i].timeout)
                {
                    session.limessagechecktimeout.Clear();
                    session.disconnectUDP();//ngat ket noi
                   
                    return;
                }
            }


        }


        private void DisableTimer()
        {
            if (timersession != null)
            {
                timersession.Dispose();
                timersession = null;
            }
        }
        #endregion
        /// <summary>
        /// Called from initmessageUDP when an ack arrives.
        /// </summary>
        public void doneack(int ida)
        {
            lock (session.lack)
            session.lack.Remove(ida);

        }
    }
}
