/*
 * Connects to an IRC chat server over plain TCP, joins one channel, and polls the socket from
 * Update without blocking. StartChat stores the channel and callbacks, then starts a coroutine.
 * That coroutine retries every reconnectTime seconds until the connect and login writes go
 * through. Each frame, ReadChat appends newly arrived bytes to a text buffer and handles at most
 * one full line. It answers a PING, passes a PRIVMSG's sender and text to the message callback, or
 * fires the connected callback on a JOIN line. StopChat closes the connection and clears both
 * callbacks.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using UnityEngine;

public class TwitchChat : MonoBehaviour {

    [SerializeField]
    private string chatUsername = "ExampleBotAccount";
    [SerializeField]
    private string channelName;

    [SerializeField]
    private string password = "oauth:YOUR_OAUTH_TOKEN";

    [SerializeField]
    private string host = "irc.chat.twitch.tv";
    [SerializeField]
    private int port = 6667;

    /// <summary>
    /// Null whenever disconnected. Update reads only while this is set and connected.
    /// </summary>
    private TcpClient twitchTcpClient;
    private StreamReader reader;
    private StreamWriter writer;
    /// <summary>
    /// Kept across frames, so a multibyte character split between two reads is completed on the
    /// next call.
    /// </summary>
    private Decoder decoder;
    /// <summary>
    /// Text received but not yet split into lines. It may end with a partial line.
    /// </summary>
    private string received = "";
    private float reconnectTime = 1f;

    private OnChatConnectedDelegate onChatConnected;
    private OnMessageReceivedDelegate onMessageReceivedDelegate;

    private string code;

    void Start() {

    }

    void Update() {
        if (twitchTcpClient != null && twitchTcpClient.Connected) {
            ReadChat();
        }
    }

    /// <summary>
    /// The coroutine closes any existing connection first. Both callbacks are later invoked from
    /// Update on the main thread.
    /// </summary>
    public void StartChat(string channelName, string code, OnChatConnectedDelegate onChatConnected, OnMessageReceivedDelegate onMessageReceivedDelegate) {
        this.channelName = channelName;
        this.code = code;
        this.onChatConnected = onChatConnected;
        this.onMessageReceivedDelegate = onMessageReceivedDelegate;

        StartCoroutine(ConnectCoroutine());
    }
    public void StopChat() {
        Disconnect();
        onChatConnected = null;
        onMessageReceivedDelegate = null;
    }

    /// <summary>
    /// Loops until a connection and the login writes succeed. Each failure is logged, shown as a
    /// toast, and followed by a wait of reconnectTime seconds.
    /// </summary>
    IEnumerator ConnectCoroutine() {
        Disconnect();
        int attempt = 0;
        do {
            Debug.Log("TwitchChat Connect: Try to connect to " + host + " " + port + " (attempt " + ++attempt + ")");
            try {
                // The TcpClient constructor connects synchronously, so each attempt holds up the
                // frame until it connects or fails.
                twitchTcpClient = new TcpClient(host, port);
                reader = new StreamReader(twitchTcpClient.GetStream());
                // Decoding uses the reader's encoding, which is UTF-8 by default for StreamReader.
                decoder = reader.CurrentEncoding.GetDecoder();
                received = "";
                writer = new StreamWriter(twitchTcpClient.GetStream());
                // Login order follows IRC: PASS before NICK and USER, and JOIN last.
                writer.WriteLine("PASS " + password);
                writer.WriteLine("NICK " + chatUsername);
                writer.WriteLine("USER " + chatUsername + " 8 * :" + chatUsername);
                writer.WriteLine("JOIN #" + channelName);
                writer.Flush();
                break;
            } catch (SocketException e) {
                string str = "Socket exception: " + e;
                Debug.Log(str);
                Toaster.Toast(str);
            } catch (Exception e) {
                string str = "Unknown exception: " + e;
                Debug.Log(str);
                Toaster.Toast(str);
            }
            yield return new WaitForSeconds(reconnectTime);
        } while (true);
    }
    /// <summary>
    /// Each member is checked for null, so calling this twice, or before any connect, does nothing.
    /// </summary>
    void Disconnect() {
        if (twitchTcpClient != null) {
            twitchTcpClient.Close();
            twitchTcpClient = null;
        }
        if (reader != null) {
            reader.Close();
            reader = null;
        }
        if (writer != null) {
            writer.Close();
            writer = null;
        }
    }
    /// <summary>
    /// Requires an open connection, because writer is null after Disconnect.
    /// </summary>
    private void SendIrcMessage(string message) {
        writer.WriteLine(message);
        writer.Flush();
    }
    private void SendPong() {
        SendIrcMessage("PONG :tmi.twitch.tv");
    }
    public void SendChatMessage(string message) {
        SendIrcMessage(":" + chatUsername + "!" + chatUsername + "@" + chatUsername + ".tmi.twitch.tv" + " PRIVMSG #" + channelName + " :" + message);
    }
    void ReadChat() {
        // Takes only the bytes that have arrived, so no read waits for the rest of a line, and
        // handles one complete line a frame, including lines that arrived together.
        int available = twitchTcpClient.Available;
        if (available > 0) {
            byte[] bytes = new byte[available];
            // Read may return fewer bytes than were available, so only count of them are decoded.
            int count = twitchTcpClient.GetStream().Read(bytes, 0, available);
            char[] chars = new char[decoder.GetCharCount(bytes, 0, count)];
            received += new string(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0));
        }
        int lineEnd = received.IndexOf('\n');
        if (lineEnd >= 0) {
            // Accepts both LF and CRLF line endings, since the CR is trimmed off.
            string message = received.Substring(0, lineEnd).TrimEnd('\r');
            received = received.Substring(lineEnd + 1);
            Debug.Log(message);
            // Exact match on the server's keepalive. Replying with PONG keeps the connection open.
            if (message.Equals("PING :tmi.twitch.tv")) {
                this.SendPong();
                return;
            } else if (message.Contains("PRIVMSG")) {
                // Get the user's name.
                int splitPoint = message.IndexOf("!", 1);
                // For ":alice!alice@host PRIVMSG #c :hi", the part before the first "!" past
                // position 0 is ":alice", and dropping the colon gives "alice". The message text
                // then starts after the next colon past position 0, giving "hi".
                string viewerName = message.Substring(0, splitPoint).Substring(1);
                // Get the user's message.
                message = message.Substring(message.IndexOf(":", 1) + 1);

                if (onMessageReceivedDelegate != null) {
                    onMessageReceivedDelegate(viewerName, message);
                }
                return;
            } else if (message.Contains("JOIN")) {
                if (onChatConnected != null) {
                    onChatConnected();
                }
                return;
            }
        }
    }
    public delegate void OnChatConnectedDelegate();
    public delegate void OnMessageReceivedDelegate(string viewerName, string message);
}
