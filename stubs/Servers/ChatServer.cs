// Stand-in for Twitch's chat server: a small IRC server on 127.0.0.1 at a free port. It takes
// PASS/NICK/USER, answers JOIN and PING, keeps the PRIVMSG lines that clients send and lets its owner
// post a viewer's lines into the channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class ChatServer : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<(StreamWriter writer, string channel)> joined = new List<(StreamWriter, string)>();
    readonly List<string> sent = new List<string>();

    /// <summary>Every chat line, the clients' and the posted ones: viewer, text.</summary>
    public event Action<string, string> Message;

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>The last client's login: "nick password".</summary>
    public string Login { get; private set; }

    /// <summary>The PRIVMSG lines that clients sent.</summary>
    public List<string> Sent { get { lock (sent) return new List<string>(sent); } }

    public ChatServer()
    {
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
    }

    void Serve(TcpClient client)
    {
        string nick = "justinfan", password = "";
        StreamWriter writer = null;
        try
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            {
                writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n" };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] words = line.Split(' ');
                    // Any PASS is taken and NICK gets no reply here, unlike Twitch, which answers
                    // a login with its welcome numerics (001 to 004, then the message of the day)
                    // and refuses a bad OAuth token with a NOTICE.
                    if (words[0] == "PASS") password = words[1];
                    else if (words[0] == "NICK") { nick = words[1]; Login = nick + " " + password; }
                    else if (words[0] == "PING") Write(writer, "PONG" + line.Substring(4));
                    else if (words[0] == "JOIN")
                    {
                        lock (joined) joined.Add((writer, words[1].TrimStart('#')));
                        // Only the JOIN echo is sent here, whereas Twitch follows it with the 353
                        // names list and the 366 end-of-names line.
                        Write(writer, $":{nick}!{nick}@{nick}.tmi.twitch.tv JOIN {words[1]}");
                    }
                    else if (words.Length > 1 && words[1] == "PRIVMSG")
                    {
                        lock (sent) sent.Add(line);
                        int text = line.IndexOf(" :", StringComparison.Ordinal);
                        Message?.Invoke(words[0].Substring(1, words[0].IndexOf('!') - 1), text < 0 ? "" : line.Substring(text + 2));
                    }
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        lock (joined) joined.RemoveAll(j => j.writer == writer);
    }

    static void Write(StreamWriter writer, string line)
    {
        lock (writer)
        {
            writer.WriteLine(line);
            writer.Flush();
        }
    }

    /// <summary>A viewer writes lines in the channel that the clients joined, sent together.</summary>
    public void Post(string viewer, params string[] texts)
    {
        List<(StreamWriter writer, string channel)> clients;
        lock (joined) clients = new List<(StreamWriter, string)>(joined);
        foreach (var (writer, channel) in clients)
        {
            try { Write(writer, string.Join("\r\n", texts.Select(text => $":{viewer}!{viewer}@{viewer}.tmi.twitch.tv PRIVMSG #{channel} :{text}"))); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }
        foreach (string text in texts) Message?.Invoke(viewer, text);
    }

    public void Dispose()
    {
        listener.Stop();
        lock (joined) foreach (var (writer, _) in joined) try { writer.BaseStream.Close(); } catch (IOException) { }
    }
}
