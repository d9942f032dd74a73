// The start's scene building: what Unity's main scene, hello scene and prefabs hold, built on the
// engine stand-in, with blank placeholders for art. The example and the tests use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MLAPI;
using MLAPI.Transports.UNET;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds every object the example and tests reach into; BuildMain fills the fields, BuildHello only
/// Manager, Transport and Overlay.
/// </summary>
public class Scene : IDisposable
{
    public ChatServer ChatServer;
    public OverlayServer Overlay;
    public NetworkManager Manager;
    public UNetTransport Transport;
    public StreamOverlayCompanionController Controller;
    public TwitchChat Chat;
    public GameObject LoginPanel, CodePanel, PlayerPrefab, BitsPrefab, PooPrefab, DummyPrefab;
    public Button TwitchTab, DirectTab, ConnectButton, CancelButton;
    public Text ChannelLabel, Placeholder, CodeText, CodeTimer;
    public InputField ChannelInput;
    public Toaster Toaster;
    public Transform NameCanvas;
    public List<GameObject> AvatarPrefabs = new List<GameObject>();

    /// <summary>
    /// One mesh instance shared by every placeholder model built by Model.
    /// </summary>
    static readonly Mesh Cube = new Mesh { name = "Cube" };

    /// <summary>The main scene: network manager, companion controller with its panels, toaster,
    /// name canvas, camera, floor, border triggers and the prefabs.</summary>
    public static Scene BuildMain(bool relayOnly = false)
    {
        // StreamOverlayCompanionController.Start builds the log path from AppData, which only
        // Windows always has.
        if (Environment.GetEnvironmentVariable("AppData") == null)
            Environment.SetEnvironmentVariable("AppData", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        var s = new Scene();
        // Objects and all Engine.Set calls on their fields come between BeginLoad and EndLoad;
        // OverlayServer is only made after EndLoad.
        Engine.BeginLoad();
        s.AddNetworkManager();
        // The controller and TwitchChat share one object; the controller's chat field is pointed
        // at this TwitchChat further down.
        var root = Obj("StreamOverlayCompanionController", null, typeof(StreamOverlayCompanionController), typeof(TwitchChat));
        s.Controller = root.GetComponent<StreamOverlayCompanionController>();
        s.Chat = root.GetComponent<TwitchChat>();
        var c = s.Controller;

        Transform canvas = Ui("Canvas", null, 1920, 1080).transform;
        s.LoginPanel = Ui("LoginPanel", canvas, 400, 300);
        s.TwitchTab = Ui("TwitchChatTab", s.LoginPanel.transform, 100, 30, typeof(Button), typeof(Image)).GetComponent<Button>();
        s.DirectTab = Ui("DirectTab", s.LoginPanel.transform, 100, 30, typeof(Button), typeof(Image)).GetComponent<Button>();
        s.ChannelLabel = Ui("ChannelIpLabel", s.LoginPanel.transform, 100, 30, typeof(Text)).GetComponent<Text>();
        s.ChannelInput = Ui("ChannelIpInput", s.LoginPanel.transform, 200, 30, typeof(InputField)).GetComponent<InputField>();
        s.Placeholder = Ui("Placeholder", s.ChannelInput.transform, 200, 30, typeof(Text)).GetComponent<Text>();
        s.ConnectButton = Ui("ConnectButton", s.LoginPanel.transform, 100, 30, typeof(Button)).GetComponent<Button>();
        s.CodePanel = Ui("CodePanel", canvas, 400, 300);
        s.CodeText = Ui("CodeText", s.CodePanel.transform, 200, 40, typeof(Text)).GetComponent<Text>();
        s.CodeTimer = Ui("CodeTimer", s.CodePanel.transform, 100, 40, typeof(Text)).GetComponent<Text>();
        s.CancelButton = Ui("CancelButton", s.CodePanel.transform, 100, 30, typeof(Button)).GetComponent<Button>();
        // The code panel starts hidden and the login panel shown; Show prints which is active.
        s.CodePanel.SetActive(false);
        s.ChannelLabel.text = "Channel";
        s.Placeholder.text = "Enter Channel Name";
        // The direct tab starts grey, so the twitch tab reads as the chosen one; Show prints both
        // tab colours.
        s.DirectTab.GetComponent<Image>().color = Color.gray;
        // The buttons call straight into the controller; Scene.Click invokes these listeners only
        // for active, interactable buttons.
        s.TwitchTab.onClick.AddListener(c.OnClickTwitchChatTab);
        s.DirectTab.onClick.AddListener(c.OnClickDirectTab);
        s.ConnectButton.onClick.AddListener(c.ConnectToChatOrDirect);
        s.CancelButton.onClick.AddListener(c.CancelCodeVerification);

        var toaster = Ui("Toaster", canvas, 400, 600, typeof(Toaster));
        toaster.tag = "Toaster";
        s.Toaster = toaster.GetComponent<Toaster>();
        // The toast prefab's child order is what ToastText relies on.
        s.Toaster.toastPrefab = ToastPrefab();

        s.NameCanvas = Ui("NameCanvas", null, 1920, 1080).transform;
        var camera = Obj("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        // Unity cameras face +z by default, so from z -10 this one looks at the origin where the
        // floor and avatars are.
        camera.transform.position = new Vector3(0, 0, -10);
        // Centre y -0.5 with height 1 puts the floor's top face at y 0, across x -6 to 6.
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(12, 1, 2), false);
        // The four triggers ring the play area: the top one spans y 5 to 7, the left x -7 to -5;
        // their 14-unit length covers the 12-wide floor and the corners.
        Box("TopTrigger", new Vector3(0, 6, 0), new Vector3(14, 2, 2), true);
        Box("BottomTrigger", new Vector3(0, -6, 0), new Vector3(14, 2, 2), true);
        Box("LeftTrigger", new Vector3(-6, 0, 0), new Vector3(2, 14, 2), true);
        Box("RightTrigger", new Vector3(6, 0, 0), new Vector3(2, 14, 2), true);

        // The dummy is a custom controller with one Dummy material, kept apart from AvatarPrefabs
        // and passed in as avatarDummyPrefab.
        s.DummyPrefab = AvatarPrefab<AvatarCustomController>("DummyAvatar", out _);
        Model(s.DummyPrefab, "Dummy");
        // This list, in this order, becomes the controller's avatarPrefabs.
        s.AvatarPrefabs.AddRange(new[] { Bear(), Cat(), Custom(), Dog(), Frog(), Owl() });
        s.PlayerPrefab = PlayerPrefabPart();
        s.BitsPrefab = BitsPrefabPart();
        s.PooPrefab = PooPrefabPart();
        // Engine.Set writes a field by its name string, so each name must match the field on the
        // target type exactly.
        Engine.Set(c, "chat", s.Chat);
        s.ChatServer = new ChatServer();
        Engine.Set(s.Chat, "host", "127.0.0.1");
        Engine.Set(s.Chat, "port", s.ChatServer.Port);
        Engine.Set(c, "nameCanvas", s.NameCanvas);
        Engine.Set(c, "nameContainerPrefab", NameContainerPrefab());
        Engine.Set(c, "loginPanel", s.LoginPanel);
        Engine.Set(c, "twitchChatButton", s.TwitchTab);
        Engine.Set(c, "directButton", s.DirectTab);
        Engine.Set(c, "channelIpLabel", s.ChannelLabel);
        Engine.Set(c, "channelIpPlaceholder", s.Placeholder);
        Engine.Set(c, "channelIpInput", s.ChannelInput);
        Engine.Set(c, "connectButton", s.ConnectButton);
        Engine.Set(c, "codePanel", s.CodePanel);
        Engine.Set(c, "codeText", s.CodeText);
        Engine.Set(c, "codeTimer", s.CodeTimer);
        Engine.Set(c, "avatarDummyPrefab", s.DummyPrefab);
        Engine.Set(c, "avatarPrefabs", s.AvatarPrefabs);
        Engine.EndLoad();
        s.Overlay = new OverlayServer("127.0.0.1", 7777, relayOnly, s.ChatServer, s.PlayerPrefab, s.BitsPrefab, s.PooPrefab);
        return s;
    }

    /// <summary>The hello scene: NetworkManager with UNetTransport, and HelloWorldManager.</summary>
    public static Scene BuildHello()
    {
        var s = new Scene();
        Engine.BeginLoad();
        s.AddNetworkManager();
        Obj("HelloWorldManager", null, typeof(HelloWorldManager));
        Engine.EndLoad();
        // No chat server and no prefabs here, so the hello overlay server gets nulls and relay
        // off; its address is read from the transport itself.
        s.Overlay = new OverlayServer(s.Transport.ConnectAddress, s.Transport.ConnectPort, false, null, null, null, null);
        return s;
    }

    public void Dispose()
    {
        // Only the chat server is disposed; it is null for the hello scene, hence the ?.
        ChatServer?.Dispose();
    }

    void AddNetworkManager()
    {
        var o = Obj("NetworkManager", null, typeof(NetworkManager), typeof(UNetTransport));
        Manager = o.GetComponent<NetworkManager>();
        Transport = o.GetComponent<UNetTransport>();
        // NetworkManager.Update casts this config entry to UNetTransport to connect, so without
        // this line StartClient would fail on its next frame.
        Manager.NetworkConfig.NetworkTransport = Transport;
    }

    /// <summary>Runs frames of 1/60 s; realTime also waits between them, for sockets to answer.</summary>
    public void Run(float seconds, bool realTime = false)
    {
        // The frame count is seconds times 60, rounded: 0.5 gives 30 frames, 0.005 gives none.
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            Engine.Frame(1 / 60f);
            // About one frame's length, so a socket reply can arrive between frames.
            if (realTime) System.Threading.Thread.Sleep(16);
        }
    }

    /// <summary>Clicks a button as a pointer would: only an active, interactable one reacts.</summary>
    public static void Click(Button button)
    {
        if (button.interactable && button.gameObject.activeInHierarchy) button.onClick.Invoke();
    }

    /// <summary>
    /// Children of the toaster that carry a Toast, in child order; Where(t =&gt; t) uses Unity's
    /// object truth test to drop children without one.
    /// </summary>
    public List<Toast> Toasts => Toaster.transform.Cast<Transform>().Select(t => t.GetComponent<Toast>()).Where(t => t).ToList();
    /// <summary>
    /// Child 1 is TextHolder and its child 0 is Text, as ToastPrefab builds it; reordering the
    /// prefab's children breaks this.
    /// </summary>
    public static string ToastText(Toast toast) => toast.transform.GetChild(1).GetChild(0).GetComponent<Text>().text;

    /// <summary>What the screen holds.</summary>
    public string Show()
    {
        var sb = new StringBuilder();
        // LoginPanel is null in the hello scene, which then shows only GUI lines and objects.
        if (LoginPanel != null)
        {
            sb.AppendLine($"login panel: {(LoginPanel.activeSelf ? "shown" : "hidden")}, label '{ChannelLabel.text}', placeholder '{Placeholder.text}', input '{ChannelInput.text}', connect {(ConnectButton.interactable ? "usable" : "not usable")}");
            sb.AppendLine($"tabs: twitch {TwitchTab.GetComponent<Image>().color}, direct {DirectTab.GetComponent<Image>().color}");
            sb.AppendLine($"code panel: {(CodePanel.activeSelf ? "shown" : "hidden")}, code '{CodeText.text}', timer '{CodeTimer.text}' size {CodeTimer.fontSize} {CodeTimer.color}");
            foreach (Toast t in Toasts) sb.AppendLine("toast: " + ToastText(t).Replace("\n", " "));
            foreach (string line in ChatServer.Sent) sb.AppendLine("chat: " + line);
            // Each label's first Text child is its Name, as the name container prefab has no other
            // Text.
            foreach (NameContainer label in NameCanvas.GetComponentsInChildren<NameContainer>())
                sb.AppendLine($"name label: '{label.GetComponentInChildren<Text>().text}' at {label.transform.localPosition}");
        }
        foreach (string label in Engine.GuiLabels) sb.AppendLine("gui label: " + label);
        foreach (string button in Engine.GuiButtons) sb.AppendLine("gui button: " + button);
        // Every root object is listed, with extra lines for players, items and poo models.
        foreach (GameObject o in Engine.SceneRoots)
        {
            sb.AppendLine($"object: {o.name} at {o.transform.position}");
            var player = o.GetComponent<NetworkPlayer>();
            if (player != null)
            {
                var avatar = player.avatar?.GetComponent<AvatarInterface>();
                var body = avatar?.GetComponentInChildren<Renderer>();
                var rigidbody = o.GetComponent<Rigidbody>();
                // rigidbody is read without a null check; the player prefab always has one.
                // Without a renderer the colour list is empty.
                sb.AppendLine($"player: {o.name}, avatar {avatar?.name}, rotation {o.transform.eulerAngles}, scale {player.avatar?.localScale}, velocity {rigidbody.velocity}, colours {string.Join(" ", body?.materials.Select(m => m.color) ?? new Color[0])}");
            }
            var item = o.GetComponent<StreamOverlayDragableWithText>();
            // Passing true includes inactive children, needed because the item's text canvas
            // starts inactive.
            if (item != null) sb.AppendLine($"item: '{o.GetComponentsInChildren<Text>(true).First().text.Replace("\n", " ")}', scale {o.transform.localScale}");
            var model = item is StreamPoo ? o.GetComponentInChildren<MeshFilter>() : null;
            if (model != null) sb.AppendLine($"poo model: mesh {model.mesh.name}, scale {model.transform.localScale}");
        }
        return sb.ToString();
    }

    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        var o = new GameObject(name, types);
        // worldPositionStays false keeps the child's local values, so Part's localPosition is
        // relative to the parent.
        if (parent != null) o.transform.SetParent(parent, false);
        return o;
    }

    static GameObject Ui(string name, Transform parent, float width, float height, params Type[] types)
    {
        // RectTransform goes first in the type list so the object's transform is a RectTransform,
        // which the cast below relies on.
        var o = Obj(name, parent, types.Prepend(typeof(RectTransform)).ToArray());
        ((RectTransform)o.transform).sizeDelta = new Vector2(width, height);
        return o;
    }

    static GameObject Part(string name, Transform parent, Vector3 position, params string[] materials)
    {
        var o = Obj(name, parent);
        o.transform.localPosition = position;
        // With no material names the part is an empty grouping object.
        if (materials.Length > 0) Model(o, materials);
        return o;
    }

    static Renderer Model(GameObject o, params string[] materials)
    {
        o.AddComponent<MeshFilter>().mesh = Cube;
        var r = o.AddComponent<MeshRenderer>();
        // Each part gets a new Material per name, so no two parts share a material even with the
        // same name.
        r.sharedMaterials = materials.Select(m => new Material(m)).ToArray();
        return r;
    }

    static void Box(string name, Vector3 position, Vector3 size, bool trigger)
    {
        var box = Obj(name, null, typeof(BoxCollider)).GetComponent<BoxCollider>();
        box.transform.position = position;
        box.size = size;
        box.isTrigger = trigger;
    }

    static GameObject ToastPrefab()
    {
        // Image becomes child 0 and TextHolder child 1, the order ToastText reads.
        var toast = Engine.Prefab(Ui("Toast", null, 400, 60, typeof(Toast)));
        Ui("Image", toast.transform, 60, 60, typeof(Image), typeof(LayoutElement)).GetComponent<LayoutElement>().preferredHeight = 60;
        var holder = Ui("TextHolder", toast.transform, 340, 60);
        Ui("Text", holder.transform, 340, 60, typeof(Text), typeof(LayoutElement)).GetComponent<LayoutElement>().preferredHeight = 60;
        return toast;
    }

    static GameObject NameContainerPrefab()
    {
        // The root's BoxCollider2D is set as boxCollider and the Trigger child's, made a trigger,
        // as triggerCollider.
        var o = Engine.Prefab(Ui("NameContainer", null, 120, 30, typeof(NameContainer), typeof(BoxCollider2D)));
        var trigger = Ui("Trigger", o.transform, 120, 30, typeof(BoxCollider2D), typeof(NameContainerTrigger));
        trigger.GetComponent<BoxCollider2D>().isTrigger = true;
        var container = o.GetComponent<NameContainer>();
        Engine.Set(trigger.GetComponent<NameContainerTrigger>(), "nameContainer", container);
        Engine.Set(container, "boxCollider", o.GetComponent<BoxCollider2D>());
        Engine.Set(container, "triggerCollider", trigger.GetComponent<BoxCollider2D>());
        Engine.Set(container, "profileImage", Ui("ProfileImage", o.transform, 30, 30, typeof(Image)).GetComponent<Image>());
        // Name is the container's only Text, so GetComponentInChildren<Text> finds it.
        Ui("Name", o.transform, 90, 30, typeof(Text));
        return o;
    }

    static GameObject PlayerPrefabPart()
    {
        // NetworkPlayerInput's references all point at components on this same object.
        var o = Engine.Prefab(Obj("Player", null, typeof(NetworkObject), typeof(NetworkPlayer), typeof(NetworkPlayerController), typeof(NetworkPlayerInput), typeof(Rigidbody)));
        var input = o.GetComponent<NetworkPlayerInput>();
        Engine.Set(input, "viewerRigidbody", o.GetComponent<Rigidbody>());
        Engine.Set(input, "networkPlayer", o.GetComponent<NetworkPlayer>());
        Engine.Set(input, "networkObject", o.GetComponent<NetworkObject>());
        return o;
    }

    /// <summary>An item prefab: NetworkObject, NetworkItem, the item and its collider, and its hidden text canvas.</summary>
    static GameObject ItemPrefab<T>(string name, out T item) where T : StreamOverlayDragableWithText
    {
        var o = Engine.Prefab(Obj(name, null, typeof(NetworkObject), typeof(NetworkItem), typeof(T), typeof(BoxCollider)));
        var canvas = Ui("Canvas", o.transform, 200, 60, typeof(CanvasBalancer));
        item = o.GetComponent<T>();
        Engine.Set(item, "uiText", Ui("Text", canvas.transform, 200, 60, typeof(Text)).GetComponent<Text>());
        // The text canvas starts inactive; Show still reads it by including inactive children.
        canvas.SetActive(false);
        return o;
    }

    static GameObject BitsPrefabPart()
    {
        var o = ItemPrefab<TwitchBit>("Bits", out var bit);
        // Each tier is (name, rotates, hovers): Bits1 only rotates, Bits100 only hovers, Bits1000
        // does both.
        var tiers = new[] { ("Bits1", true, false), ("Bits100", false, true), ("Bits1000", true, true) };
        foreach (var (name, rotates, hovers) in tiers)
        {
            var tier = Engine.Prefab(Obj(name, null));
            Model(tier, name);
            if (rotates) Engine.Set(tier.AddComponent<RotateObject>(), "spinningVelocity", new Vector3(0, 90, 0));
            if (hovers)
            {
                var hover = tier.AddComponent<HoverObject>();
                Engine.Set(hover, "hoverDirection", new Vector3(0, 0.1f, 0));
                Engine.Set(hover, "hoverSpeed", 2f);
            }
            // The field name comes from the tier name with its first letter lowered: Bits100 gives
            // bits100Prefab.
            Engine.Set(bit, char.ToLower(name[0]) + name.Substring(1) + "Prefab", tier);
        }
        return o;
    }

    /// <summary>The poo: its model child, and two types that differ in every list.</summary>
    static GameObject PooPrefabPart()
    {
        var o = ItemPrefab<StreamPoo>("Poo", out var poo);
        // The model child carries the Poo material; Show reads its mesh and scale for poo items.
        Engine.Set(poo, "model", Part("Model", o.transform, Vector3.zero, "Poo"));
        Engine.Set(poo, "boxCollider", o.GetComponent<BoxCollider>());
        // Each list holds two entries, index 0 for the plain poo and 1 for the golden one; index 1
        // gives the GoldenPoo mesh, scale 0.8 and a collider centre at y 0.4.
        Engine.Set(poo, "meshes", new List<Mesh> { new Mesh { name = "Poo" }, new Mesh { name = "GoldenPoo" } });
        Engine.Set(poo, "materials", new List<Material> { new Material("Poo"), new Material("GoldenPoo") });
        Engine.Set(poo, "rotation", new List<Vector3> { Vector3.zero, new Vector3(0, 90, 0) });
        Engine.Set(poo, "scale", new List<float> { 0.5f, 0.8f });
        Engine.Set(poo, "colliderCenter", new List<Vector3> { new Vector3(0, 0.25f, 0), new Vector3(0, 0.4f, 0) });
        Engine.Set(poo, "colliderSize", new List<Vector3> { Vector3.one * 0.5f, Vector3.one * 0.8f });
        return o;
    }

    static GameObject AvatarPrefab<T>(string name, out T controller) where T : AvatarInterface
    {
        var o = Engine.Prefab(Obj(name, null, typeof(T), typeof(BoxCollider)));
        var box = o.GetComponent<BoxCollider>();
        // With the default unit size the box then spans y 0 to 1, resting on the avatar's origin.
        box.center = new Vector3(0, 0.5f, 0);
        controller = o.GetComponent<T>();
        return o;
    }

    /// <summary>Name, speech bubble, badge and poo-spawn anchors; the ones not named stay unset.</summary>
    static void Anchors(AvatarInterface avatar, Transform parent, params string[] fields)
    {
        // y is raised before each use, so anchors stack from 1.3 up by 0.1: the bear's six run 1.3
        // to 1.8.
        float y = 1.2f;
        foreach (string field in fields) Engine.Set(avatar, field, Part(field, parent, new Vector3(0, y += 0.1f, 0)).transform);
    }

    static void Ears(Transform head, string material)
    {
        // Ears sit 0.3 left and right and 0.3 above the head's centre, each with its own
        // AvatarEar.
        Part("EarLeft", head, new Vector3(-0.3f, 0.3f, 0), material).AddComponent<AvatarEar>();
        Part("EarRight", head, new Vector3(0.3f, 0.3f, 0), material).AddComponent<AvatarEar>();
    }

    static AvatarNeck Neck(GameObject o, AvatarInterface avatar)
    {
        var neck = o.AddComponent<AvatarNeck>();
        Engine.Set(neck, "avatar", avatar);
        return neck;
    }

    static GameObject Tail(Transform parent, string material)
    {
        var tail = Part("Tail", parent, new Vector3(0, 0.3f, 0.5f), material);
        Engine.Set(tail.AddComponent<AvatarTail>(), "swingChildren", true);
        // The tail is a chain Tail, TailMiddle, TailTip, each 0.3 further along z than its parent.
        Part("TailTip", Part("TailMiddle", tail.transform, new Vector3(0, 0, 0.3f), material).transform, new Vector3(0, 0, 0.3f), material);
        return tail;
    }

    static GameObject Bear()
    {
        var o = AvatarPrefab<AvatarBearController>("BearAvatar", out var bear);
        // The bear's parts hang under an empty Model object that carries AvatarFloat, so they
        // float together.
        var model = Part("Model", o.transform, Vector3.zero);
        model.AddComponent<AvatarFloat>();
        Engine.Set(bear, "body", Part("Body", model.transform, new Vector3(0, 0.4f, 0), "BearFur", "BearBelly"));
        var head = Part("Head", model.transform, new Vector3(0, 0.9f, 0), "BearHead");
        Neck(head, bear);
        Ears(head.transform, "BearEar");
        // The bear gets all six anchors.
        Anchors(bear, o.transform, "nameHolder", "speachBubbleHolder", "followerBadgeHolder", "subscriberBadgeHolder", "bitBadgeHolder", "pooSpawn");
        return o;
    }

    static GameObject Cat()
    {
        var o = AvatarPrefab<AvatarCatController>("CatAvatar", out var cat);
        Engine.Set(cat, "body", Part("Body", o.transform, new Vector3(0, 0.4f, 0), "CatEyes", "CatFur"));
        var head = Part("Head", o.transform, new Vector3(0, 0.9f, 0), "CatHead");
        Neck(head, cat);
        Ears(head.transform, "CatEar");
        Tail(o.transform, "CatTail");
        Anchors(cat, o.transform, "nameHolder", "speachBubbleHolder");
        return o;
    }

    static GameObject Custom()
    {
        var o = AvatarPrefab<AvatarCustomController>("CustomAvatar", out _);
        // The custom avatar sets no fields and no anchors; its only parts are a body with a hat on
        // it.
        Part("Hat", Part("Body", o.transform, new Vector3(0, 0.5f, 0), "CustomBody").transform, new Vector3(0, 0.6f, 0), "CustomHat");
        return o;
    }

    static GameObject Dog()
    {
        var o = AvatarPrefab<AvatarDogController>("DogAvatar", out var dog);
        var torso = Part("Torso", o.transform, new Vector3(0, 0.4f, 0), "DogTorso");
        // The dog's AvatarNeck is on the Neck part under the torso, and the head hangs from it.
        var neck = Part("Neck", torso.transform, new Vector3(0, 0.3f, 0.3f), "DogNeck");
        Neck(neck, dog);
        var head = Part("Head", neck.transform, new Vector3(0, 0.3f, 0), "DogHead");
        Ears(head.transform, "DogEar");
        Engine.Set(dog, "torso", torso);
        Engine.Set(dog, "neck", neck);
        Engine.Set(dog, "head", head);
        Engine.Set(dog, "tongue", Part("Tongue", head.transform, new Vector3(0, -0.1f, 0.3f), "DogTongue"));
        Engine.Set(dog, "nose", Part("Nose", head.transform, new Vector3(0, 0, 0.4f), "DogNose"));
        Tail(torso.transform, "DogTail");
        Anchors(dog, o.transform, "nameHolder", "pooSpawn");
        return o;
    }

    static GameObject Frog()
    {
        var o = AvatarPrefab<AvatarFrogController>("FrogAvatar", out var frog);
        var model = Part("FrogModel", o.transform, new Vector3(0, 0.3f, 0), "FrogSkin");
        var bubble = Part("FrogBubble", model.transform, new Vector3(0, -0.1f, 0.3f), "FrogBubble");
        bubble.transform.localScale = new Vector3(0.4f, 0.3f, 0.4f);
        // On the frog, AvatarFloat sits on the root rather than on a model child.
        var float_ = o.AddComponent<AvatarFloat>();
        Engine.Set(float_, "translationMaxZ", 0.05f);
        Engine.Set(float_, "speedZ", 1.5f);
        // The frog's head both looks and swings, so its neck builds on the tail's rotation.
        var head = Part("Head", model.transform, new Vector3(0, 0.3f, 0), "FrogHead");
        var swing = head.AddComponent<AvatarTail>();
        Engine.Set(swing, "angleMaxZ", 10f);
        Engine.Set(swing, "speedZ", 0.5f);
        // Neck returns the AvatarNeck it added, so flipXZ is set on that component.
        Engine.Set(Neck(head, frog), "flipXZ", true);
        Engine.Set(frog, "frogModel", model.transform);
        Engine.Set(frog, "frogBubble", bubble.transform);
        Anchors(frog, o.transform, "nameHolder");
        return o;
    }

    static GameObject Owl()
    {
        var o = AvatarPrefab<AvatarOwlController>("OwlAvatar", out var owl);
        var upper = Part("UpperBody", o.transform, new Vector3(0, 0.5f, 0));
        var torso = Part("Torso", upper.transform, Vector3.zero, "OwlTorso");
        // The front and back torso pieces each sit under an empty holder 0.3 ahead of or behind
        // the torso.
        Part("TorsoFront", Part("Front", torso.transform, new Vector3(0, 0, -0.3f)).transform, Vector3.zero, "OwlTorsoFront");
        Part("TorsoButtocks", Part("Back", torso.transform, new Vector3(0, 0, 0.3f)).transform, Vector3.zero, "OwlButtocks");
        var body = torso.AddComponent<AvatarOwlBody>();
        Engine.Set(body, "shoulderLeft", Part("ShoulderLeft", torso.transform, new Vector3(-0.5f, 0.2f, 0), "OwlWing"));
        Engine.Set(body, "shoulderRight", Part("ShoulderRight", torso.transform, new Vector3(0.5f, 0.2f, 0), "OwlWing"));
        var neck = Part("Neck", upper.transform, new Vector3(0, 0.5f, 0));
        // The owl's neck uses AvatarOwlNeck instead of the AvatarNeck used by the other animals.
        Engine.Set(neck.AddComponent<AvatarOwlNeck>(), "avatar", owl);
        var head = Part("Head", neck.transform, new Vector3(0, 0.3f, 0), "OwlHead");
        var brows = Part("EyeBrowns", head.transform, new Vector3(0, 0.3f, -0.3f));
        foreach (string side in new[] { "Left", "Middle", "Right" }) Part("EyeBrown" + side, brows.transform, Vector3.zero, "OwlBrow");
        var eyes = Part("Eyes", head.transform, new Vector3(0, 0.1f, -0.4f));
        var eyesController = eyes.AddComponent<AvatarOwlEyes>();
        foreach (string side in new[] { "Left", "Right" })
        {
            // Eye holders sit 0.18 either side of the eyes' centre; each holder carries the
            // AvatarOwlEye.
            var holder = Part("Eye" + side, eyes.transform, new Vector3(side == "Left" ? -0.18f : 0.18f, 0, 0));
            var eyeball = Part("Eyeball" + side, holder.transform, Vector3.zero, "OwlEye");
            var eye = holder.AddComponent<AvatarOwlEye>();
            Engine.Set(eye, "avatar", owl);
            // iris and the lids are assigned directly on the eye; its avatar goes through
            // Engine.Set.
            eye.iris = Part("Iris", eyeball.transform, new Vector3(0, 0, -0.1f), "OwlIris");
            Part("Pupil", eyeball.transform, new Vector3(0, 0, -0.12f), "OwlPupil");
            eye.lidUpper = Part("LidUpper", eyeball.transform, new Vector3(0, 0.05f, 0), "OwlLid");
            eye.lidLower = Part("LidLower", eyeball.transform, new Vector3(0, -0.05f, 0), "OwlLid");
            // Each eye is handed to the eyes controller as leftEye or rightEye by its side.
            Engine.Set(eyesController, side == "Left" ? "leftEye" : "rightEye", eye);
        }
        Engine.Set(owl, "upperBody", upper);
        Engine.Set(owl, "torso", torso);
        Engine.Set(owl, "neck", neck);
        Engine.Set(owl, "head", head);
        Engine.Set(owl, "feathers", Part("Feathers", head.transform, new Vector3(0, 0.4f, 0), "OwlFeathers"));
        Engine.Set(owl, "eyeBrowns", brows);
        Engine.Set(owl, "eyes", eyes);
        Engine.Set(owl, "beak", Part("Beak", head.transform, new Vector3(0, 0, -0.45f), "OwlBeak"));
        Engine.Set(owl, "feet", Part("Feet", o.transform, Vector3.zero, "OwlFeet"));
        Anchors(owl, o.transform, "nameHolder", "speachBubbleHolder", "bitBadgeHolder");
        return o;
    }
}
