/*
 * Drives the companion's login: either connects straight to a typed address and port, or joins a
 * Twitch channel's chat and shows a random five-letter code the viewer must post there within a
 * countdown. A chat message equal to the code records its sender as the viewer. The controller
 * then waits one second for a message starting with '&' that carries the server address encrypted
 * with that code. If none arrives, it connects over the relay and asks to join a room named after
 * the channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DUCK.Crypto;
using MLAPI;
using MLAPI.Transports;
using MLAPI.Transports.UNET;
using UnityEngine;
using UnityEngine.UI;

public class StreamOverlayCompanionController : MonoBehaviour
{
    [SerializeField]
    private TwitchChat chat = null;
    [SerializeField]
    private Transform nameCanvas = null;
    [SerializeField]
    private GameObject nameContainerPrefab = null;

    [SerializeField]
    private GameObject loginPanel = null;
    [SerializeField]
    private Button twitchChatButton = null;
    [SerializeField]
    private Button directButton = null;
    [SerializeField]
    private Text channelIpLabel = null;
    [SerializeField]
    private Text channelIpPlaceholder = null;
    [SerializeField]
    private InputField channelIpInput = null;
    [SerializeField]
    private Button connectButton = null;

    [SerializeField]
    private GameObject codePanel = null;
    [SerializeField]
    private Text codeText = null;
    [SerializeField]
    private Text codeTimer = null;

    [SerializeField]
    private GameObject avatarDummyPrefab = null;
    [SerializeField]
    private List<GameObject> avatarPrefabs = null;

    /// <summary>
    /// Maps each prefab name with "Avatar" removed and upper-cased, e.g. "AvatarCat" to "CAT", to
    /// its prefab; filled in Start.
    /// </summary>
    private Dictionary<string, GameObject> avatarPrefabMap = new Dictionary<string, GameObject>();

    /// <summary>
    /// With 26 letters and length 5 there are 26^5 = 11,881,376 possible codes.
    /// </summary>
    static string codeChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    static int codeLength = 5;
    /// <summary>
    /// True while the chat tab is selected, false for the direct tab; picks the branch in
    /// ConnectToChatOrDirect.
    /// </summary>
    bool isInputChannel = true;

    /// <summary>
    /// Seconds the viewer has to post the code; SetTimer uses half of it, 10, as the point where
    /// the label starts turning red.
    /// </summary>
    static int codeTime = 20;

    string logPath = null;
    string code = null;

    Coroutine codeTimerCoroutine = null;
    Coroutine connectChatCoroutine = null;

    float chatReconnectTime = 3.0f;
    float chatReconnectMaxAttempts = 3.0f;

    /// <summary>
    /// Empty until a chat message matches the code; '&amp;' messages are ignored while it is empty,
    /// and it is sent as connection data.
    /// </summary>
    string ownViewerName = "";

    Coroutine waitForServerIPOrUseRelayCoroutine = null;
    float waitForServerIPTime = 1.0f;

    public void Start()
    {
        foreach( GameObject avatarPrefab in avatarPrefabs )
        {
            // Dictionary.Add throws if two prefabs reduce to the same key.
            avatarPrefabMap.Add(avatarPrefab.name.Replace("Avatar", "").ToUpper(), avatarPrefab);
        }

        // Builds the player log path from the parent of the AppData folder through LocalLow,
        // company and product name; OnGUI shows it every frame.
        logPath = UtilString.CombinePaths(new string[] { Environment.GetEnvironmentVariable("AppData"), "..", "LocalLow", Application.companyName, Application.productName, "Player.log" });

        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(10, 10, 600, 300));
        GUILayout.Label("You can find the log file here:");
        GUILayout.Label(logPath);
        GUILayout.EndArea();
    }

    public void OnClickTwitchChatTab()
    {
        directButton.GetComponent<Image>().color = Color.gray;
        twitchChatButton.GetComponent<Image>().color = Color.white;

        channelIpLabel.text = "Channel";
        channelIpPlaceholder.text = "Enter Channel Name";

        isInputChannel = true;
    }

    public void OnClickDirectTab()
    {
        twitchChatButton.GetComponent<Image>().color = Color.gray;
        directButton.GetComponent<Image>().color = Color.white;
        
        channelIpLabel.text = "IP:Port";
        channelIpPlaceholder.text = "203.0.113.27:7777";

        isInputChannel = false;
    }

    public void ConnectToChatOrDirect()
    {
        if (isInputChannel)
        {
            // Stays disabled until the chat connects or all attempts are used, so a second click
            // cannot start a parallel retry loop.
            connectButton.interactable = false;
            GenerateCode();
            connectChatCoroutine = StartCoroutine(ConnectChatCoroutine());
        }
        else
        {
            ConnectToNetworkServer(channelIpInput.text);
        }
    }

    public void Test()
    {
        string ipAndPort = "192.168.0.27:7777";
        string code = "REBFN";
        SimpleAESEncryption.AESEncryptedText enc = SimpleAESEncryption.Encrypt(ipAndPort, code);

        Debug.Log(enc.EncryptedText);
        Debug.Log(enc.IV);
        Debug.Log(SimpleAESEncryption.Decrypt(enc.EncryptedText, enc.IV, code));
    }

    public void OnChatConnected()
    {
        Debug.Log("OnChatConnected");
        Toaster.Toast("Successfully connected to Twitch chat of " + channelIpInput.text);
        if (connectChatCoroutine != null)
        {
            StopCoroutine(connectChatCoroutine);
            connectChatCoroutine = null;
            connectButton.interactable = true;
        }
        loginPanel.SetActive(false);
        codePanel.SetActive(true);
        codeText.text = code;
        ownViewerName = "";
        codeTimerCoroutine = StartCoroutine(CodeTimerCoroutine());
    }

    IEnumerator ConnectChatCoroutine()
    {
        // attempt is incremented inside the toast text, so the toasts read 1/3, 2/3, 3/3.
        // StartChat is called every 3 seconds until OnChatConnected stops this loop; after the
        // last wait the button is enabled again.
        for (int attempt = 0; attempt < chatReconnectMaxAttempts; )
        {
            Toaster.Toast("Trying to connect to Twitch chat of " + channelIpInput.text + " (attempt " + (++attempt).ToString() + "/" + chatReconnectMaxAttempts.ToString() + ")");
            chat.StartChat(channelIpInput.text, code, OnChatConnected, OnMessageReceived);
            yield return new WaitForSeconds(chatReconnectTime);
        }
        connectButton.interactable = true;
    }

    IEnumerator CodeTimerCoroutine()
    {
        // Counts down from 20 by frame time; OnTimerRanOut runs from here only if the loop
        // finishes, not when a verified code stops the coroutine.
        float time = codeTime;
        SetTimer(time);
        while(time > 0.0f)
        {
            yield return null;
            time -= Time.deltaTime;
            SetTimer(time);
        }

        OnTimerRanOut();
    }

    void OnTimerRanOut()
    {
        chat.StopChat();
        loginPanel.SetActive(true);
        codePanel.SetActive(false);
    }

    public void CancelCodeVerification()
    {
        if (codeTimerCoroutine != null)
        {
            StopCoroutine(codeTimerCoroutine);
            codeTimerCoroutine = null;
        }
        OnTimerRanOut();
    }

    void SetTimer(float time)
    {
        // Integer half of 20 is 10. At 5 s left the colour is halfway from red to black, the font
        // size is 18 + 0.75 × 12 = 27, and the label reads Ceil(5) = 5. The font grows from 18 at
        // the start to 30 at zero.
        int halfCodeTime = codeTime / 2;
        if (time >= halfCodeTime)
        {
            codeTimer.color = Color.black;
        }
        else
        {
            codeTimer.color = Color.Lerp(Color.red, Color.black, time / halfCodeTime);
        }
        codeTimer.fontSize = (int)(18 + (1.0f - time / codeTime) * 12);
        codeTimer.text = Mathf.Ceil(time).ToString();
    }

    public void OnMessageReceived(string viewerName, string message)
    {
        // A message equal to the code verifies its sender: the countdown stops, the name is kept,
        // and a one second wait for encrypted server data starts, replacing any earlier wait.
        if (code.Equals(message))
        {
            Debug.Log("OnCodeVerified for " + viewerName);
            codePanel.SetActive(false);
            chat.SendChatMessage(viewerName + " successfully connected via Stream Overlay Companion.");
            ownViewerName = viewerName;
            if (codeTimerCoroutine != null)
            {
                StopCoroutine(codeTimerCoroutine);
                codeTimerCoroutine = null;
            }
            Toaster.Toast("Successfully verified code. You will try to connect as " + ownViewerName + ".");
            if (waitForServerIPOrUseRelayCoroutine != null)
            {
                StopCoroutine(waitForServerIPOrUseRelayCoroutine);
            }
            waitForServerIPOrUseRelayCoroutine = StartCoroutine(WaitForServerIPOrUseRelayCoroutine());
        }
        else if(message[0] == '&' && ownViewerName != "")
        {
            // Reached only for messages starting with '&' after a viewer has been verified.
            Toaster.Toast("Received connection data for Stream Overlay server.");
            message = message.Substring(1);
            Debug.Log(message);
            // The encrypted part runs up to and including the first space at index 1 or later, and
            // the rest is the IV: "abc xyz" gives enc "abc " and iv "xyz". With no space IndexOf
            // returns -1, the sum is 0 and the message is dropped.
            int indexOfEnc = message.IndexOf(" ", 1) + 1;
            if (indexOfEnc < 1)
            {
                return;
            }
            string enc = message.Substring(0, indexOfEnc);
            Debug.Log(enc);
            string iv = message.Substring(indexOfEnc);
            Debug.Log(iv);
            string ipAndPort = null;
            try
            {
                // The verification code serves as the key; a FormatException drops the message
                // without connecting.
                ipAndPort = SimpleAESEncryption.Decrypt(enc, iv, code);
            }
            catch (FormatException ex)
            {
                Debug.Log("Decrypt: " + ex);
                return;
            }
            Debug.Log("!!! " + ownViewerName + " !!! " + ipAndPort);
            // Cancelled so the relay fallback does not start a second client after this direct
            // attempt.
            if (waitForServerIPOrUseRelayCoroutine != null)
            {
                StopCoroutine(waitForServerIPOrUseRelayCoroutine);
                waitForServerIPOrUseRelayCoroutine = null;
            }
            ConnectToNetworkServer(ipAndPort);
        }
    }

    IEnumerator WaitForServerIPOrUseRelayCoroutine()
    {
        yield return new WaitForSeconds(waitForServerIPTime);
        waitForServerIPOrUseRelayCoroutine = null;
        ConnectToNetworkServer(null);
    }

    void ConnectToNetworkServer(string ipAndPort)
    {
        // null selects the relay, which afterwards joins a room named after the channel input.
        // Otherwise the address is split at its last colon, so "a:b:7777" gives address "a:b" and
        // port 7777. With no colon or an unparsable port, it returns before any client starts.
        if (ipAndPort == null)
        {
            Toaster.Toast("Starting connection to Stream Overlay server over relay.");
            RelayTransport.Enabled = true;
        }
        else
        {
            UNetTransport unetTransport = NetworkManager.Singleton.GetComponent<UNetTransport>();
            int indexOfColon = ipAndPort.LastIndexOf(':');
            if (indexOfColon < 0)
            {
                return;
            }
            unetTransport.ConnectAddress = ipAndPort.Substring(0, indexOfColon);
            try
            {
                unetTransport.ConnectPort = int.Parse(ipAndPort.Substring(indexOfColon + 1));
            } catch (Exception ex)
            {
                Debug.Log("Parse Port: " + ex);
                return;
            }
            Debug.Log("!!! " + unetTransport.ConnectAddress + " !!! " + unetTransport.ConnectPort);
            Toaster.Toast("Starting direct connection to Stream Overlay server.");
            RelayTransport.Enabled = false;
        }
        // The ASCII bytes of the verified viewer name go with the connection request; they are
        // empty if no code has been verified.
        NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(ownViewerName);
        try
        {
            NetworkManager.Singleton.StartClient();
        } catch (Exception ex)
        {
            Debug.Log("StartClient: " + ex);
            return;
        }

        if (ipAndPort == null)
        {
            StartCoroutine(JoinRoomCoroutine(channelIpInput.text));
        }
    }

    IEnumerator JoinRoomCoroutine(string roomNameToJoin)
    {
        // every message seems to fail at the beginning
        yield return new WaitForSeconds(3.0f);

        UNetTransport unetTransport = NetworkManager.Singleton.GetComponent<UNetTransport>();

        // BinaryWriter writes the int as four little-endian bytes, then the length-prefixed room
        // name. The stream cannot grow, so a name too long for the 46-byte buffer makes the write
        // throw; only the first 37 bytes are sent.
        byte[] buffer = new byte[46];
        using (MemoryStream ms = new MemoryStream(buffer))
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(int.Parse("FF03FFFF", NumberStyles.HexNumber));
                writer.Write(roomNameToJoin);
            }
        }

        ArraySegment<byte> payload = new ArraySegment<byte>(buffer, 0, 37);
        unetTransport.Send(NetworkManager.Singleton.LocalClientId, payload, NetworkChannel.Internal);
    }

    private void OnClientConnected(ulong clientId)
    {
        Debug.Log("!!!!!!!!!!!!!!!!!!! OnClientConnected: clientId = " + clientId);
        Toaster.Toast("Successfully connected to Stream Overlay server with client id " + clientId);
    }

    private void OnClientDisconnected(ulong clientId)
    {
        Debug.Log("!!!!!!!!!!!!!!!!!!! OnClientDisconnected: " + clientId);
        Toaster.Toast("Disconnected from Stream Overlay server");
        loginPanel.SetActive(true);
    }

    /// <summary>
    /// Builds the code one letter at a time from a cryptographic generator, storing it in the code
    /// field as well as returning it.
    /// </summary>
    string GenerateCode()
    {
        code = "";
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            for (int i = 0; i < codeLength; i++)
            {
                int rnd = NextRandomIndex(rng, codeChars.Length);
                code += codeChars[rnd];
            }
        }
        Debug.Log(code);
        return code;
    }

    private static int NextRandomIndex(RandomNumberGenerator rng, int max)
    {
        byte[] buffer = new byte[1];
        // Rejection sampling keeps letters equally likely. For 26, 256 % 26 = 22, so limit is 234
        // and bytes 234 to 255 are redrawn, leaving exactly 9 byte values per index; max must be
        // between 1 and 256.
        int limit = 256 - (256 % max);
        do
        {
            rng.GetBytes(buffer);
        } while (buffer[0] >= limit);
        return buffer[0] % max;
    }

    public Transform GetNameCanvas()
    {
        return nameCanvas;
    }

    public GameObject GetNameContainerPrefab()
    {
        return nameContainerPrefab;
    }

    public GameObject GetAvatarPrefab(string avatarType)
    {
        if (!avatarPrefabMap.ContainsKey(avatarType))
        {
            return null;
        }
        return avatarPrefabMap[avatarType];
    }

    public GameObject GetAvatarDummyPrefab()
    {
        return avatarDummyPrefab;
    }

    [ContextMenu("Test Toast")]
    public void TestToast()
    {
        Toaster.Toast("Testing the toaster!");
    }
}
