/*
 * Drives the login and code panels of the main scene against the local chat server.
 * Frames.RunUntil steps frames in real time while the sockets answer. ShowCode enters the channel,
 * clicks Connect and returns the shown code once its panel opens, so a test can then post that
 * code as a viewer. The tests cover the code and countdown, retries without a server, verification
 * with its chat confirmation, and the timeout and cancel paths.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public static class Frames
{
    /// <summary>Runs frames in real time until the condition holds, for the sockets to answer.</summary>
    public static void RunUntil(Func<bool> condition, double seconds = 5)
    {
        var clock = Stopwatch.StartNew();
        // Stops when the condition holds or after the given wall-clock seconds, whichever comes
        // first. The final assertion then fails a wait that timed out instead of letting it pass.
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            Engine.Frame(1 / 60f);
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Matches by prefix, so a toast with a variable tail, such as an exception message, still
    /// counts.
    /// </summary>
    public static bool Toasted(Scene s, string start) => s.Toasts.Any(t => Scene.ToastText(t).StartsWith(start));

    /// <summary>Types the channel, clicks Connect and waits for the code panel.</summary>
    public static string ShowCode(Scene s)
    {
        s.ChannelInput.text = "streamer";
        Scene.Click(s.ConnectButton);
        RunUntil(() => s.CodePanel.activeSelf);
        return s.CodeText.text;
    }
}

public class ChatTests
{
    [Fact]
    public void ConnectShowsAFiveLetterCodeAndACountdownOnceTheChatIsJoined()
    {
        using Scene s = Scene.BuildMain();
        Engine.Set(s.Chat, "chatUsername", "viewerbot");
        Engine.Set(s.Chat, "password", "oauth:token");
        s.ChannelInput.text = "streamer";
        Scene.Click(s.ConnectButton);
        // Connect is disabled at once, before any frame runs.
        Assert.False(s.ConnectButton.interactable);
        Assert.True(Frames.Toasted(s, "Trying to connect to Twitch chat of streamer (attempt 1/3)"));
        Frames.RunUntil(() => s.CodePanel.activeSelf);
        Assert.False(s.LoginPanel.activeSelf);
        Assert.Equal("viewerbot oauth:token", s.ChatServer.Login);
        Assert.Matches("^[A-Z]{5}$", s.CodeText.text);
        Assert.Equal(("20", Color.black, 18), (s.CodeTimer.text, s.CodeTimer.color, s.CodeTimer.fontSize));
        s.Run(12.1f);
        // After 12.1 s, 7.9 s remain and show as 8, in a larger font and with red at 0.21.
        Assert.Equal(("8", 25), (s.CodeTimer.text, s.CodeTimer.fontSize));
        Assert.Equal(0.21f, s.CodeTimer.color.r, 2);
    }

    [Fact]
    public void WithNoChatServerEachAttemptFailsAndConnectComesBackAfterTheThird()
    {
        using Scene s = Scene.BuildMain();
        // Without the chat server, each attempt ends in a socket exception.
        s.ChatServer.Dispose();
        s.ChannelInput.text = "streamer";
        Scene.Click(s.ConnectButton);
        Assert.True(Frames.Toasted(s, "Socket exception: "));
        // By 6.1 s the third attempt has been toasted, and Connect comes back only after that
        // attempt fails too.
        s.Run(6.1f);
        Assert.True(Frames.Toasted(s, "Trying to connect to Twitch chat of streamer (attempt 3/3)"));
        Assert.False(s.ConnectButton.interactable);
        s.Run(3f);
        Assert.True(s.ConnectButton.interactable);
        Assert.False(s.CodePanel.activeSelf);
    }

    [Fact]
    public void OnlyTheRightCodeVerifiesTheViewerAndIsConfirmedInChat()
    {
        using Scene s = Scene.BuildMain();
        string code = Frames.ShowCode(s);
        s.ChatServer.Post("bob", "WRONG");
        s.Run(0.5f, true);
        Assert.True(s.CodePanel.activeSelf);
        // Two lines that arrive together are both read.
        s.ChatServer.Post("bob", "WRONG", code);
        Frames.RunUntil(() => !s.CodePanel.activeSelf);
        string timer = s.CodeTimer.text;
        // The confirmation is posted to chat exactly once, and only after the right code.
        Frames.RunUntil(() => s.ChatServer.Sent.Count == 1);
        Assert.EndsWith("PRIVMSG #streamer :bob successfully connected via Stream Overlay Companion.", s.ChatServer.Sent.Single());
        Assert.True(Frames.Toasted(s, "Successfully verified code. You will try to connect as bob."));
        s.Run(2f);
        // The countdown stops once the code is verified.
        Assert.Equal(timer, s.CodeTimer.text);
    }

    [Fact]
    public void TheTimeOutAndCancelStopTheChatAndBringBackTheLogin()
    {
        using Scene s = Scene.BuildMain();
        string code = Frames.ShowCode(s);
        s.Run(20.1f);
        Assert.Equal((true, false, 0f), (s.LoginPanel.activeSelf, s.CodePanel.activeSelf, float.Parse(s.CodeTimer.text)));
        // The right code posted after the timeout sends nothing back.
        s.ChatServer.Post("bob", code);
        s.Run(0.5f, true);
        Assert.Empty(s.ChatServer.Sent);

        Frames.ShowCode(s);
        Scene.Click(s.CancelButton);
        Assert.Equal((true, false), (s.LoginPanel.activeSelf, s.CodePanel.activeSelf));
        string timer = s.CodeTimer.text;
        s.Run(1f);
        // Cancel stops the countdown as well.
        Assert.Equal(timer, s.CodeTimer.text);
    }
}
