/*
 * Drives the main scene through each way a client connects: a code verified in chat that carries a
 * direct address, a chat code with no address that joins a relay room, the Direct tab's IP:Port
 * field, and a connection that is dropped or refused. It also covers the hello scene's Client
 * button. Each case asserts on the transport settings, the relay flag, the connection data, and
 * the toasts and log lines the connection leaves behind.
 */
using System;
using System.Linq;
using System.Text;
using MLAPI;
using MLAPI.Transports;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    /// <summary>Shows the code, lets "bob" write it in chat and runs until the code panel hides.</summary>
    static void Verify(Scene s)
    {
        string code = Frames.ShowCode(s);
        s.ChatServer.Post("bob", code);
        // Waiting for the panel to hide makes the helper return only once the posted code is
        // accepted, so callers time the connection from that point.
        Frames.RunUntil(() => !s.CodePanel.activeSelf);
    }

    [Fact]
    public void TheAddressFromChatStartsADirectConnectionAndABadLineIsIgnored()
    {
        using Scene s = Scene.BuildMain();
        (s.Transport.ConnectAddress, s.Transport.ConnectPort) = ("localhost", 1);
        Verify(s);
        Frames.RunUntil(() => s.Manager.IsConnectedClient);
        // A direct connection leaves the relay off and records the verifying viewer as the client
        // viewer.
        Assert.Equal(("127.0.0.1", 7777, false, "bob"), (s.Transport.ConnectAddress, s.Transport.ConnectPort, RelayTransport.Enabled, s.Overlay.ClientViewer));
        Assert.True(Frames.Toasted(s, "Starting direct connection to Stream Overlay server."));
        // Running another 1.5 s checks that a successful direct connection never falls back to the
        // relay.
        s.Run(1.5f);
        Assert.False(Frames.Toasted(s, "Starting connection to Stream Overlay server over relay."));

        // A line that fails to decrypt must only be logged. The count of connection log lines
        // staying at one shows it started no second connection.
        s.ChatServer.Post("streamoverlay", "&abc def");
        Frames.RunUntil(() => Engine.Log.Any(l => l.StartsWith("Decrypt: System.FormatException")));
        Assert.Equal(1, Engine.Log.Count(l => l.StartsWith("!!! 127.0.0.1 !!! 7777")));
    }

    [Fact]
    public void WithNoAddressTheClientJoinsTheChannelsRoomOverTheRelay()
    {
        using Scene s = Scene.BuildMain(relayOnly: true);
        Verify(s);
        // The relay connect starts between 0.9 s and 1.1 s after the code is accepted, so the
        // client is not yet running at 0.9 s.
        s.Run(0.9f);
        Assert.False(s.Manager.IsClient);
        s.Run(0.2f);
        Assert.True(RelayTransport.Enabled && s.Manager.IsConnectedClient);
        // Over the relay the connection data carries the viewer's name as ASCII bytes, while the
        // direct connect below sends none.
        Assert.Equal(Encoding.ASCII.GetBytes("bob"), s.Manager.NetworkConfig.ConnectionData);
        Assert.True(Frames.Toasted(s, "Starting connection to Stream Overlay server over relay."));
        // The room join goes out between 3.8 s and 4.2 s after verification, and the overlay
        // records exactly one request.
        s.Run(2.7f);
        Assert.Empty(s.Overlay.JoinRequests);
        s.Run(0.4f);
        Assert.Equal((unchecked((int)0xFF03FFFF), "streamer", 37), s.Overlay.JoinRequests.Single());
    }

    /// <summary>Connects from the Direct tab; the login panel is hidden once Connect is clicked.</summary>
    static void Direct(Scene s, string address, bool hideLogin = false)
    {
        Scene.Click(s.DirectTab);
        s.ChannelInput.text = address;
        Scene.Click(s.ConnectButton);
        // Hiding the login panel here lets callers check that a drop or refusal brings it back.
        s.LoginPanel.SetActive(!hideLogin);
        // Two frames give the connect click time to take effect.
        s.Run(2 / 60f);
    }

    [Fact]
    public void DirectConnectNeedsAColonAndANumericPort()
    {
        using Scene s = Scene.BuildMain();
        Direct(s, "localhost");
        // Neither address may start a client or show a toast. The second, with a non-numeric port,
        // is expected to log a port parse FormatException.
        Direct(s, "127.0.0.1:port");
        Assert.Contains(Engine.Log, l => l.StartsWith("Parse Port: System.FormatException"));
        Assert.False(s.Manager.IsClient);
        Assert.Empty(s.Toasts);

        // Turning the relay on first shows that a direct connect switches it off.
        RelayTransport.Enabled = true;
        (s.Transport.ConnectAddress, s.Transport.ConnectPort) = ("localhost", 1);
        Direct(s, "127.0.0.1:7777");
        Assert.Equal(("127.0.0.1", 7777, false, true), (s.Transport.ConnectAddress, s.Transport.ConnectPort, RelayTransport.Enabled, s.Manager.IsConnectedClient));
        Assert.Empty(s.Manager.NetworkConfig.ConnectionData);
        Assert.True(Frames.Toasted(s, "Starting direct connection to Stream Overlay server."));
    }

    [Fact]
    public void ConnectedDroppedAndRefusedClientsAreToastedAndTheLoginComesBack()
    {
        using Scene s = Scene.BuildMain();
        Direct(s, "127.0.0.1:7777", true);
        Assert.True(Frames.Toasted(s, "Successfully connected to Stream Overlay server with client id 1"));
        s.Overlay.Drop();
        Assert.True(Frames.Toasted(s, "Disconnected from Stream Overlay server"));
        Assert.True(s.LoginPanel.activeSelf && !s.Manager.IsClient);

        // Dismissing every toast and waiting a second clears the old messages, so the checks below
        // see only toasts from the refused attempt.
        foreach (Toast t in s.Toasts) t.OnPointerDown(null);
        s.Run(1f);
        // With the overlay refusing, no success toast may appear, yet the disconnect toast and the
        // login panel must still come back.
        s.Overlay.Refusing = true;
        Direct(s, "127.0.0.1:7777", true);
        Assert.False(Frames.Toasted(s, "Successfully connected"));
        Assert.True(Frames.Toasted(s, "Disconnected from Stream Overlay server"));
        Assert.True(s.LoginPanel.activeSelf);
    }

    [Fact]
    public void HelloSceneClientButtonConnectsAndShowsClientMode()
    {
        Scene.BuildHello();
        Engine.Frame(1 / 60f);
        Engine.Click("Client");
        // Two frames after the click, the GUI shows only the transport and mode labels.
        Engine.Frame(1 / 60f);
        Engine.Frame(1 / 60f);
        Assert.Equal(new[] { "Transport: UNetTransport", "Mode: Client" }, Engine.GuiLabels);
        Assert.True(NetworkManager.Singleton.IsConnectedClient);
    }
}
