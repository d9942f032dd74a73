using System;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using UnityEngine;

public class TwitchChat : MonoBehaviour {

    private string chatUsername = "ExampleBotAccount";
    [SerializeField]
    private string channelName;

    private string password = "oauth:YOUR_OAUTH_TOKEN";

    [SerializeField]
    private string host = "irc.chat.twitch.tv";
    [SerializeField]
    private int port = 6667;

    private TcpClient twitchTcpClient;
    private StreamReader reader;
    private StreamWriter writer;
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

    IEnumerator ConnectCoroutine() {
        Disconnect();
        int attempt = 0;
        do {
            Debug.Log("TwitchChat Connect: Try to connect to " + host + " " + port + " (attempt " + ++attempt + ")");
            try {
                twitchTcpClient = new TcpClient(host, port);
                reader = new StreamReader(twitchTcpClient.GetStream());
                writer = new StreamWriter(twitchTcpClient.GetStream());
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
        if (twitchTcpClient.Available > 0) {
            string message = reader.ReadLine();
            Debug.Log(message);
            if (message.Equals("PING :tmi.twitch.tv")) {
                this.SendPong();
                return;
            } else if (message.Contains("PRIVMSG")) {
                // Get the user's name.
                int splitPoint = message.IndexOf("!", 1);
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
