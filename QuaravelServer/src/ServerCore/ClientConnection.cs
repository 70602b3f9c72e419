/*
 * Drives one client socket. Asynchronous receives land in receiveBuffer and are appended to a ring
 * buffer, and each CR LF terminated line is handed to a CommandParser. Outgoing packets go back as
 * text lines through a StreamWriter over the same socket. OnDataReceived parses each chunk and
 * only then calls WaitForData again, so a connection's chunks are parsed one after another. A
 * closed socket, a receive error or data that does not fit the ring buffer ends in
 * server.DisconnectHosterClient. The ua field, filled by LoadUserData, backs the user getters.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Quaravel.Server.Library;
using Quaravel.Tools;
using System.IO;

namespace ServerCore
{
public sealed partial class ClientConnection {
    
    private System.Net.Sockets.Socket socket;
    
    private SvServer server;
    
    private System.Net.Sockets.NetworkStream stream;
    
    private System.IO.StreamWriter writer;

    /// encryption.
    private string nonce = Crypt.nonce(32);
    
    /// <summary>
    /// Each BeginReceive fills at most these 4096 bytes; OnDataReceived copies them into ringBuffer
    /// before the next receive reuses the array.
    /// </summary>
    private byte[] receiveBuffer = new byte[4096];
    
    /// <summary>
    /// Keeps partial lines between receives. If a push cannot store all received bytes, for example
    /// once unterminated data has filled it, the client is disconnected.
    /// </summary>
    private Ringbuffer ringBuffer = new Ringbuffer(32768);

    /// incoming packets handler.
    private CommandParser parser;
    /// <summary>
    /// Created on the first WaitForData and reused for every later receive.
    /// </summary>
    private System.AsyncCallback receiveCallback;
    /// <summary>
    /// Null until LoadUserData succeeds; HasUserData, GetUserName and GetUserData all read it.
    /// </summary>
    private D ua;
    
    /// <summary>
    /// Only wires up the parser and the writer; no data is read until WaitForData or ResumeWaiting
    /// is called.
    /// </summary>
    public ClientConnection(System.Net.Sockets.Socket socket, SvServer server) {
        this.socket = socket;
        this.server = server;
        parser = new CommandParser(this, server);
        stream = new System.Net.Sockets.NetworkStream(this.socket);
        writer = new System.IO.StreamWriter(stream);
    }

    /// Disconnect the client
    public void Disconnect() {
        // socket is set to null even when Close throws, so later calls do nothing and WaitForData
        // stops starting receives.
        if ((socket != null)) {
            try {
                socket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
                socket.Close();
            }
            catch {
                SvServer.LogException(null);
            }
            socket = null;
            server.GetLog().LogHif(this, "HifClient::disconnect() : Client was disconnected");
        }
    }
    
    public void ResumeWaiting() {
        this.WaitForData();
    }
    
    /// Tell whether this socket is belonging to user
    public bool HasUserData() {
        return !(ua == null);
    }
    
    /// Get the name of the user who owns this socket
    public string GetUserName() {
        if ((ua != null)) {
            return ua.qn;
        }
        return "<unknown>";
    }

    /// Retrieve detailed information about a user
    public void LoadUserData(int userId) {
        try {
            Quaravel.Database.DbConn db = server.GetDatabase();
            // On the caught exception ua keeps its previous value; other exception types reach the
            // caller.
            ua = new D(db, userId);
        }
        catch (System.Net.Sockets.SocketException ex) {
            SvServer.LogException(ex);
            server.GetLog().LogHifException(this, ("HifClient::getUserData() : " 
                            + ex.Message));
        }
    }
    
    public string GetNonce() {
        return this.nonce;
    }
    
    public void WaitForData() {
        try {
            if ((socket != null)) {
                if ((receiveCallback == null)) {
                    receiveCallback = new System.AsyncCallback(this.OnDataReceived);
                }
                // Asks for up to the whole buffer with no state object; completion is handled by
                // OnDataReceived.
                socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, System.Net.Sockets.SocketFlags.None, receiveCallback, null);
            }
        }
        catch (System.Exception ex) {
            SvServer.LogException(ex);
            server.GetLog().LogHifException(this, ("HifClient::waitForData() : " 
                            + ex.Message));
        }
    }

    /// sends a message to the client.
    public void SendPacket2(CommandBuilder packet) {
        try {
            // afu is decoded as UTF-8 and the writer encodes the text again; CR LF is appended to
            // match the line framing used for incoming messages.
            string text = System.Text.Encoding.UTF8.GetString(packet.afu);
            writer.Write((text + "\r\n"));
            // Flush sends the line now instead of leaving it in the writer's buffer.
            writer.Flush();
        }
        catch (System.ObjectDisposedException ex) {
            SvServer.LogException(ex);
        }
        catch (System.Exception ex) {
            SvServer.LogException(ex);
        }
    }
    
    public void SendPacket(CommandBuilder packet) {
        this.SendPacket2(packet);
    }

    /// Process incoming messages
    private void ProcessMessages() {
        // Control bytes at the front, such as CR or LF, are dropped before searching for the next
        // line end.
        this.SkipControlCharacters();
        if ((ringBuffer.size() > 0)) {
            byte[] lineEnd = new byte[2];
            lineEnd[0] = 13;
            lineEnd[1] = 10;
            int length = -1;
            // Loops while a CR LF is found, popping the number of bytes find reports as one
            // message; bytes after the last line end stay buffered for the next receive.
            while ((length = ringBuffer.find(lineEnd)) > -1) {
                byte[] data = new byte[length];
                ringBuffer.pop(ref data, length);
                // Decoded as ASCII, so any byte above 127 becomes '?', even though outgoing text
                // is sent as UTF-8.
                string message = System.Text.Encoding.ASCII.GetString(data);
                server.GetLog().LogHifDebug(this, ("Message: " 
                                + message.Replace(CommandBuilder.afs, "")));
                try {
                    parser.ProcessCommand(message);
                }
                catch (System.Exception ex) {
                    SvServer.LogException(ex);
                    server.GetLog().LogHifException(this, ("HifClient::processMessages() : " 
                                    + ex.Message));
                }
            }
        }
    }
    
    /// <summary>
    /// Pops bytes until one is 32 or higher, then rollback(1) puts that byte back. Example: for a
    /// buffer of 0D 0A 'H', it pops 13 and 10, then pops 'H' and restores it. Bytes 128 to 255
    /// count as printable, and a buffer of only control bytes ends empty.
    /// </summary>
    private void SkipControlCharacters() {
        byte value = 0;
        while ((ringBuffer.size() > 0)) {
            ringBuffer.pop(ref value);
            if ((value >= 32)) {
                ringBuffer.rollback(1);
                return;
            }
        }
    }
    
    public D GetUserData() {
        return this.ua;
    }
    
    public void OnDataReceived(System.IAsyncResult result) {
        try {
            int received = 0;
            received = socket.EndReceive(result);
            // EndReceive returns 0 when the peer has closed its side, so the connection is
            // dropped.
            if ((received <= 0)) {
                server.GetLog().LogHifDebug(this, "HifClient::onDataReceived() : Socket has been closed");
                server.DisconnectHosterClient(this);
                return;
            }
            // push reports how many bytes it stored. Any shortfall means data was lost, so the
            // client is disconnected instead of parsing a broken stream.
            if ((ringBuffer.push(receiveBuffer, received) != received)) {
                server.GetLog().LogHifException(this, "HifClient::onDataReceived() : Client sent a load of crap. Kicked!");
                server.DisconnectHosterClient(this);
                return;
            }
            this.ProcessMessages();
            // The next receive starts only after all complete lines are parsed; on every
            // disconnect and error path it is not restarted.
            this.WaitForData();
        }
        catch (System.ObjectDisposedException) {
            SvServer.LogException(null);
            server.GetLog().LogHifDebugException(this, "HifClient::onDataReceived() : Socket has been closed");
            server.DisconnectHosterClient(this);
        }
        catch (System.Net.Sockets.SocketException ex) {
            SvServer.LogException(ex);
            server.GetLog().LogHifDebugException(this, ((("HifClient::onDataReceived() : Socket Exception (" 
                            + (ex.ErrorCode + ") : ")) 
                            + ex.Message)));
            server.DisconnectHosterClient(this);
        }
        catch (System.Exception ex) {
            SvServer.LogException(ex);
            server.GetLog().LogHifDebugException(this, ("HifClient::onDataReceived() : " 
                            + ex.Message));
            server.DisconnectHosterClient(this);
        }
    }
}
}
