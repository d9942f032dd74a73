/*
 * Draws an immediate-mode networking menu in a 300×300 area. Until the NetworkManager singleton
 * runs as a client or server, it offers Host, Client and Server start buttons. After that, it
 * shows the transport's type name and the current mode instead.
 */
using UnityEngine;
using MLAPI;
using System.Text;

public class HelloWorldManager : MonoBehaviour
{
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(10, 10, 300, 300));
        if (!NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer)
        {
            StartButtons();
        }
        else
        {
            StatusLabels();
        }

        GUILayout.EndArea();
    }

    static void StartButtons()
    {
        if (GUILayout.Button("Host")) NetworkManager.Singleton.StartHost();

        if (GUILayout.Button("Client"))
        {
            // The key string's ASCII bytes become the connection data. The data must be set before
            // StartClient so that it goes out with the connection request.
            NetworkManager.Singleton.NetworkConfig.ConnectionData = System.Text.Encoding.ASCII.GetBytes("CONNECTION_KEY_PLACEHOLDER");
            NetworkManager.Singleton.StartClient();
        }

        if (GUILayout.Button("Server")) NetworkManager.Singleton.StartServer();
    }

    static void StatusLabels()
    {
        // Host is tested first because a host also reports as a server and a client.
        var mode = NetworkManager.Singleton.IsHost ?
            "Host" : NetworkManager.Singleton.IsServer ? "Server" : "Client";

        GUILayout.Label("Transport: " +
            NetworkManager.Singleton.NetworkConfig.NetworkTransport.GetType().Name);
        GUILayout.Label("Mode: " + mode);
    }

    static void SubmitNewPosition()
    {
        if (GUILayout.Button(NetworkManager.Singleton.IsServer ? "Move" : "Request Position Change"))
        {
            if (NetworkManager.Singleton.ConnectedClients.TryGetValue(NetworkManager.Singleton.LocalClientId, out var networkedClient))
            {
                var player = networkedClient.PlayerObject.GetComponent<HelloWorldPlayer>();
                if (player)
                {
                    player.Move();
                }
            }
        }
    }
}
