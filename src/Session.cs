/*
 * Runs a UDP client that splits each outgoing message into 51-byte datagrams and rebuilds incoming
 * ones, with acknowledgement, resend and duplicate filtering. ConnectUDP opens a socket, and the
 * connect handler starts a receive loop. Each datagram goes through initmessageUDP, which
 * reassembles messages, answers acks and hands results to itsMessenger. sendMessageUDP compresses,
 * frames and fragments a message, and records it in lack when an ack is wanted. The TimerSession
 * created in the constructor works on its own timer thread: it reads and changes the counters,
 * lack and the timeout list, and triggers reconnects or marks the link failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace socketplugin
{
    public class Session
    {

        public int port = 9999;

        public String hostname = "203.0.113.10";


        /// <summary>
        /// Connection state as set here: 1 while ConnectUDP runs, 2 when the connect handler fires,
        /// 3 once it succeeded and receiving started, and 4 after failure or disconnect. Sending
        /// needs 2 or 3.
        /// </summary>
        public int iconnectudp = 0;
        /// <summary>
        /// Receive state: 1 and 2 inside ReceiveUDP, 3 once a callback runs, 4 after an error.
        /// While it is 1, ReceiveUDP returns at once.
        /// </summary>
        public int ireceiveudp = 0;
        /// <summary>
        /// TimerSession adds one to the send count on each 4-second tick and acts on the gap
        /// between the two counters; command 127 and a fresh connection reset both to zero.
        /// </summary>
        public int numbsendudp105 = 0;
        public int numbreceiveudp105 = 0;
        /// <summary>
        /// Static, so shared by every Session. The connect handler blocks on it after starting
        /// receives, and a zero-length read sets it.
        /// </summary>
        private static ManualResetEvent receiveDone = new ManualResetEvent(false);
        /// <summary>
        /// Next acknowledgement ID; getidack returns it and then increments it, so the first ID is
        /// 0.
        /// </summary>
        public int ID = 0;
        private object objlockidmessage = new object();
        private object objlockidack = new object();
        private object objlockreceive = new object();
        private object objlockinitmessage = new object();
        /// <summary>
        /// Last datagram group ID; getIDmessage increments it first, so the first group gets 1.
        /// </summary>
        public int IDMessage = 0;
        /// <summary>
        /// When above zero, incoming messages other than command 1 must carry the same idsecret or
        /// they are dropped. It is also appended to every outgoing frame.
        /// </summary>
        public int idsecret = 0;

        /// <summary>
        /// Messages waiting for acknowledgement, keyed by ack ID. TimerSession resends and expires
        /// them, and doneack removes them.
        /// </summary>
        public Dictionary<int, Ack> lack = new Dictionary<int, Ack>();
        /// <summary>
        /// Ack IDs already handed to itsMessenger, so a resent copy is acked again but processed
        /// only once. Cleared on a fresh connection.
        /// </summary>
        public Dictionary<int, int> lidprocessed = new Dictionary<int, int>();
        /// <summary>
        /// Partly received messages, keyed by datagram group ID, held until all fragments arrive.
        /// </summary>
        public Dictionary<int, PacketMessage> htpacketmessage = new Dictionary<int, PacketMessage>();
        /// <summary>
        /// Ack IDs that TimerSession queues for removal from lack once it has finished enumerating
        /// it.
        /// </summary>
        public List<int> lidtimeout = new List<int>();
        /// <summary>
        /// Filled by addmessagetimeout. An incoming message whose command equals an entry's id
        /// removes that entry, and TimerSession disconnects when any entry outlives its timeout.
        /// </summary>
        public List<messagetimeout> limessagechecktimeout = new List<messagetimeout>();//dung them mess server tra ve
        public double timesendmessage105 = 0;
        /// <summary>
        /// Both are set once, from the first accepted message: the server timestamp, and local
        /// milliseconds since the fixed reference time used throughout.
        /// </summary>
        public Int64 timeserver = 0;//thoi gian server hien tai
        public double systemtime = 0;//ket noi den server luc nao
        public bool ispause = false;
        public Messenger itsMessenger = new Messenger();
        /// <summary>
        /// Incremented for each receive loop and stored in that loop's StateObject, so callbacks
        /// from an older loop can be told apart.
        /// </summary>
        private int pubidsocket;
        //Receive packets asynchronously (doi voi  moi client se tao ra 1 instance cua StateObject de chua du lieu )
        public class StateObject
        {
            //client  socket.
            public int idsocket;
            public Socket workSocket = null;
            // receive buffer.
            public const int BufferSize = 1024;
            /// <summary>
            /// One buffer per loop, reused by every BeginReceiveFrom; initmessageUDP ignores any
            /// read that is not exactly 51 bytes.
            /// </summary>
            public byte[] buffer = new byte[BufferSize];

        }
        private Socket _udpSocket = null;

        /// <summary>
        /// Resets every field and starts a TimerSession at once, so its ticks run even before
        /// ConnectUDP is called.
        /// </summary>
        public Session(String hostname, int portNumber)
        {
            this.hostname = hostname;
            this.port = portNumber;
            pubidsocket = 0;
            this.iconnectudp = 0;
            this.ireceiveudp = 0;
            this.numbsendudp105 = 0;
            this.numbreceiveudp105 = 0;
            this.ID = 0;
            this.IDMessage = 0;
            this.idsecret = 0;
            this.lack = new Dictionary<int, Ack>();
            this.lidprocessed = new Dictionary<int, int>();
            this.htpacketmessage = new Dictionary<int, PacketMessage>();
            this.lidtimeout = new List<int>();
            this.limessagechecktimeout = new List<messagetimeout>();
            this.timer = new TimerSession(this);
            this.timer.StartTimer();

        }
        public Socket UDPSocket
        {
            get { return _udpSocket; }
            set { _udpSocket = value; }
        }
        public TimerSession timer;

        private int ipsupport = 0;
        public IPAddress ipaddressipv4;
        public IPAddress ipaddressipv6;
        public double timecheckipserver = 0;

        /// <summary>
        /// Creates an IPv4 datagram socket and connects it to hostname and port. The ip argument is
        /// overwritten by IPAddress.Parse(hostname), so hostname must be a literal address.
        /// </summary>
        private void connectudpipv4(IPAddress ip)
        {
            //chuyen doi hostname to IP
            ip = IPAddress.Parse(hostname);

            this.UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            this.ipsupport = 1;
            try
            {
                // Connect to the remote endpoint.
                SocketAsyncEventArgs connectArgs = new SocketAsyncEventArgs();
                connectArgs.RemoteEndPoint = new IPEndPoint(ip, this.port);
                // Sets state 2 on completion and 3 on success, then starts the receive loop and
                // blocks this thread on receiveDone.
                EventHandler<SocketAsyncEventArgs> connected = new EventHandler<SocketAsyncEventArgs>((s, e) =>
                {
                    iconnectudp = 2;
                    if (e.SocketError == SocketError.Success || e.SocketError == SocketError.IsConnected)
                    {
                        iconnectudp = 3;
                        ReceiveUDP();
                        receiveDone.WaitOne();
                    }
                });
                connectArgs.Completed += connected;
                // ConnectAsync on a datagram socket usually completes at once and returns false,
                // and then Completed is not raised: run the handler on a pool thread, since it blocks.
                if (!UDPSocket.ConnectAsync(connectArgs))
                    ThreadPool.QueueUserWorkItem(o => connected(UDPSocket, connectArgs));
            }
            catch (Exception ex)
            {
                iconnectudp = 4;
            }
        }
        private void connectudpipv6(IPAddress ip)
        {
        }
        /// <summary>
        /// A call made while another is in progress (state 1) returns at once. Counters and
        /// lidprocessed are reset only when there is no connected socket or iscreateudp is true, so
        /// a reconnect that TimerSession asks for on a live socket keeps the counter gap that
        /// triggered it.
        /// </summary>
        public void ConnectUDP(bool iscreateudp)
        {
            if (iconnectudp == 1) return;
            iconnectudp = 1;
            if (((UDPSocket == null || !UDPSocket.Connected) | iscreateudp))
            {
                numbsendudp105 = numbreceiveudp105 = 0;
                lidprocessed.Clear();
            }
            // connectudpipv4 makes a new socket, so the old one is closed in either case.
            if (UDPSocket != null)
                UDPSocket.Close();
            // Zero makes TimerSession skip its 8-second check on the next tick instead of
            // measuring from before the reconnect.
            timer.mtimeout105 = 0;
            this.connectudpipv4(this.ipaddressipv4);
        }

        /// <summary>
        /// Stores the current milliseconds since the reference time together with a timeout in
        /// milliseconds. The id is matched against the command byte of later incoming messages.
        /// </summary>
        public void addmessagetimeout(int id, double timeout)
        {
            limessagechecktimeout.Add(new messagetimeout(id, (DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds, timeout));
        }

        /// <summary>
        /// Does nothing when no socket exists.
        /// </summary>
        public void disconnectUDP()
        {
            if (UDPSocket != null)
            {
                UDPSocket.Close();
                iconnectudp = 4;
            }
        }
        /// <summary>
        /// Starts the receive loop on the current socket. It drops pending timeouts and partial
        /// messages, tags a new StateObject with a fresh pubidsocket value, and posts the first
        /// receive from any sender of the matching address family.
        /// </summary>
        private void ReceiveUDP()
        {
            if (ireceiveudp == 1) return;
            try
            {
                ireceiveudp = 1;
                limessagechecktimeout.Clear();
                htpacketmessage.Clear();
                ireceiveudp = 2;
                StateObject state = new StateObject();
                state.workSocket = UDPSocket;
                pubidsocket++;
                state.idsocket = pubidsocket;
                if (this.ipsupport == 2)
                {

                    EndPoint anySender = new IPEndPoint(IPAddress.IPv6Any, 0);  // <--- 0
                    UDPSocket.BeginReceiveFrom(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ref anySender, new AsyncCallback(ReceiveCallback), state);

                }
                else
                {

                    EndPoint anySender = new IPEndPoint(IPAddress.Any, 0);  // <--- 0
                    UDPSocket.BeginReceiveFrom(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ref anySender, new AsyncCallback(ReceiveCallback), state);

                }
            }
            catch (Exception ex)
            {
                ireceiveudp = 4;
            }

        }

        /// <summary>
        /// Completes one receive, passes the bytes to initmessageUDP and posts the next receive
        /// with the same state, so each loop stays a single chain. If the state is no longer 3, it
        /// returns without completing or reposting, which ends the chain; a zero-length read ends
        /// it too and sets receiveDone.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            try
            {
                ireceiveudp = 3;
                
                Socket s = state.workSocket;
                if (iconnectudp != 3) return;




                if (this.ipsupport == 2)
                {
                    EndPoint anySender = new IPEndPoint(IPAddress.IPv6Any, 0);  // <--- 0
                    int read = s.EndReceiveFrom(ar, ref anySender);
                    if (read > 0)
                    {
                        initmessageUDP(state.buffer,read);
                        EndPoint anySender2 = new IPEndPoint(IPAddress.IPv6Any, 0);  // <--- 0
                        s.BeginReceiveFrom(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ref anySender2, new AsyncCallback(ReceiveCallback), state);
                    }
                    else
                    {
                        receiveDone.Set();
                    }
                }
                else
                {
                    EndPoint anySender = new IPEndPoint(IPAddress.Any, 0);  // <--- 0
                    int read = s.EndReceiveFrom(ar, ref anySender);
                    if (read > 0)
                    {
                        initmessageUDP(state.buffer,read);
                        EndPoint anySender2 = new IPEndPoint(IPAddress.Any, 0);  // <--- 0
                        s.BeginReceiveFrom(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, ref anySender2, new AsyncCallback(ReceiveCallback), state);




                    }
                    else
                    {
                        receiveDone.Set();
                    }
                }

                // Runs after every handled datagram, not only the first.
                if (connlistener != null)
                {
                    connlistener.doneconnect();
                }
            }
            catch (Exception e)
            {
                // Only the newest loop may mark receiving as failed, so an exception from a loop
                // whose socket ConnectUDP closed leaves the new loop's state alone.
                if (state.idsocket == pubidsocket)
                    ireceiveudp = 4;
            }
        }
        private connectListener connlistener;
        public void setConnListener(connectListener conn)
        {
            connlistener = conn;
        }

        /// <summary>
        /// Datagram layout: bytes 0 to 3 are the group ID, byte 4 the fragment index from 1, byte 5
        /// the fragment count, byte 6 the payload length up to 44, and the payload starts at byte
        /// 7. Every exception is swallowed.
        /// </summary>
        public void initmessageUDP(byte[] b,int len)
        {
            try
            {
                if (len != 51) return;
                byte[] dataidpacket = new byte[4];
                Buffer.BlockCopy(b, 0, dataidpacket, 0, 4);
                int idpacket = myIO.bytes2Int(dataidpacket);
                

                byte packetindex = b[4];
                byte numberpacket = b[5];
                byte lenpacket = b[6];
                // These bounds keep the copy inside the 51-byte datagram, since 7 + 44 = 51.
                if (packetindex < 1 || lenpacket > 44 || lenpacket > len - 7) return;
                byte[] arrdata = new byte[lenpacket];
                Buffer.BlockCopy(b, 7, arrdata, 0, lenpacket);
                if (packetindex > numberpacket) return;
                PacketMessage packetmessage = null;
                if (htpacketmessage.ContainsKey(idpacket))
                    packetmessage = htpacketmessage[idpacket];
                if (packetmessage == null)
                {
                    // The array size comes from the first fragment seen for the group; later
                    // fragments fill slot packetindex - 1.
                    packetmessage = new PacketMessage(idpacket, new Packet[numberpacket]);
                    htpacketmessage.Add(idpacket, packetmessage);
                }

                packetmessage.getArraypacket()[packetindex - 1] = new Packet(arrdata, packetindex, numberpacket);

                // The group is removed before decoding, so a fragment that arrives later with the
                // same ID starts a new group.
                if (packetmessage.checkfullpacket())
                {
                    htpacketmessage.Remove(idpacket);
                    Message message = packetmessage.createMessage();
                    if (message != null)
                    {
                        // Command 1 skips the idsecret check, and so does every message while
                        // idsecret is 0 or less.
                        if (message.getCmd() != 1 && idsecret > 0 && idsecret != message.idsecret) return;
                        //cap nhat thoi gian server
                        if (timeserver == 0)
                        {
                            timeserver = message.timestamp;
                            systemtime = (DateTime.Now - new DateTime(1990, 10, 20)).TotalMilliseconds;
                        }
                        if (message.getCmd() == 97)//ack
                        {
                            // An ack carries the acknowledged ID as an int; doneack drops it from
                            // lack, so TimerSession stops resending it.
                            timer.doneack(myIO.readInt(message));
                        }
                        else if (message.getCmd() == 127)
                        {
                            numbsendudp105 = numbreceiveudp105 = 0;
                        }
                        else
                        {

                            // Only the first entry waiting for this command is cleared.
                            int i;
                            for (i = 0; i < limessagechecktimeout.Count; i++)
                            {
                                if (limessagechecktimeout[i].idmessage == message.getCmd())
                                {
                                    limessagechecktimeout.RemoveAt(i);
                                    break;
                                }
                            }
                            //gui ve ack
                            if (message.ID >= 0)
                            {
                                Message messageack = new Message(97);
                                myIO.writeInt(message.ID, messageack);
                                sendMessageUDP(messageack, 0);
                                addlidprocessed(message);
                            }
                            else
                            {
                                itsMessenger.processMessage(message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }
        private void addlidprocessed(Message message)
        {

            if (message.ID >= 0)
            {
                if (lidprocessed.ContainsKey(message.ID) == false)
                {
                    lidprocessed.Add(message.ID, message.ID);
                    itsMessenger.processMessage(message);

                }

            }


        }
        /// <summary>
        /// The locks keep IDs unique when the timer thread and other callers send at the same time.
        /// </summary>
        private int getIDmessage()
        {
            lock (objlockidmessage)
            {
                return ++IDMessage;
            }
        }

        private int getidack()
        {
            lock (objlockidack)
            {
                return ID++;
            }
        }
        /// <summary>
        /// With ack 1 the message gets a new ack ID and is recorded in lack. With ack 0 it is
        /// marked as needing no ack (ID -1). Any other value, such as the -1 TimerSession uses to
        /// resend, keeps the existing ID and records nothing. Each call takes a new group ID, so a
        /// resend forms a separate datagram group.
        /// </summary>
        public void sendMessageUDP(Message message, int ack)
        {
            int idpacket = getIDmessage();

            if (ack == 1)
                message.setIDAck(getidack());
            else if (ack == 0)
                message.setIDAck(-1);

            // TimerSession enumerates lack on its own thread, so changes to it take its lock.
            lock (lack)
            if (ack == 1 && lack.ContainsKey(message.ID) == false && message.ID >= 0)
                lack.Add(message.ID, new Ack(message, DateTime.Now, message.ID));

            byte[] data = null;
            try
            {
                // QuickLZ at level 3. The compressed bytes are kept and quicklz is set to 1,
                // unless they come out longer than the raw buffer.
                data = QuickLZ.compress(message.getBuffer().getData(), 3);
            }
            catch (Exception e)
            {
                data = null;
            }
            if (data != null && data.Length > message.getBuffer().getData().Length) { data = message.getBuffer().getData(); }
            else
            {
                message.quicklz = 1;
            }


            byte[] idack = message.getIDAack();
            int index = 0;
            if (data.Length != 0)
            {
                //tong cong co bao nhieu byte cua message
                int lenmain = data.Length;
                // Frame layout: command byte, quicklz byte, 4-byte ack ID, 4-byte body length,
                // body, 4-byte idsecret, which gives 14 bytes of overhead.
                byte[] frame = new byte[14 + lenmain];
                frame[index] = message.getCmd();
                index++;

                frame[index] = message.quicklz;
                index++;
                for (int i = 0; i < 4; i++)
                {
                    frame[index] = idack[i];
                    index++;
                }


                byte[] lenpacket = myIO.int2Bytes(lenmain);
                for (int i = 0; i < 4; i++)
                {
                    frame[index] = lenpacket[i];
                    index++;
                }
                for (int i = 0; i < lenmain; i++)
                {
                    frame[index] = data[i];
                    index++;
                }
                byte[] idsecrets = myIO.int2Bytes(idsecret);
                for (int i = 0; i < 4; i++)
                {
                    frame[index] = idsecrets[i];
                    index++;
                }
                //tinh so luong packet
                int numberpacket = frame.Length / 44 + ((frame.Length % 44) > 0 ? 1 : 0);
                // This is the ceiling of the frame length over 44: a 100-byte frame gives 100/44 =
                // 2, plus 1 for the remaining 12, so parts of 44, 44 and 12 bytes.
                for (int i = 0; i < numberpacket; i++)
                {
                    int lenpart = 44;
                    if (lenpart > (frame.Length - i * 44))
                    {
                        lenpart = (frame.Length - i * 44);
                    }
                    //bat dau xay dung


                    byte[] arrsend = new byte[51];
                    byte[] iddata = myIO.int2Bytes(idpacket);
                    for (int j = 0; j < 4; j++)
                    {
                        arrsend[j] = iddata[j];
                    }
                    arrsend[4] = (byte)(i + 1);
                    arrsend[5] = (byte)numberpacket;
                    // Every datagram is 51 bytes. After the 7-byte header, the tail of a short
                    // last part stays zero, and the receiver reads byte 6 for the real length.
                    arrsend[6] = Convert.ToByte(lenpart);
                    Buffer.BlockCopy(frame, i * 44, arrsend, 7, lenpart);

                    // Fragments go out only on a connected socket in state 2 or 3. Otherwise they
                    // are dropped without error, while an acked message stays in lack for
                    // TimerSession to resend.
                    if (UDPSocket != null && UDPSocket.Connected)
                    {
                        if (iconnectudp == 2 || iconnectudp == 3)
                        {
                            try
                            {
                                SocketAsyncEventArgs e = new SocketAsyncEventArgs();
                                e.RemoteEndPoint = UDPSocket.RemoteEndPoint;
                                e.SetBuffer(arrsend, 0, arrsend.Length);
                                e.Completed += new EventHandler<SocketAsyncEventArgs>((s, args) =>
                                {
                                });
                                // The send is not awaited, and the empty handler ignores the
                                // completion result.
                                UDPSocket.SendAsync(e);
                            }
                            catch (Exception e1)
                            {

                            }
                        }
                    }

                }

            }
        }


    }
}
