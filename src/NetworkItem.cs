/*
 * Keeps a draggable overlay item in step with two networked strings on non-server instances. A
 * display-name change re-initialises the item with that name. An additional-data change is parsed
 * as an integer and passed to the item together with the current name.
 */
using MLAPI;
using MLAPI.NetworkVariable;
using MLAPI.NetworkVariable.Collections;
using UnityEngine;

public class NetworkItem : NetworkBehaviour
{
    NetworkVariable<string> displayName = new NetworkVariable<string>("NoName");
    NetworkVariable<string> additionalData = new NetworkVariable<string>("");

    private StreamOverlayDragableWithText item;

    public void Awake()
    {
        if (IsServer)
        {
            return;
        }
        displayName.OnValueChanged += NameChanged;
        additionalData.OnValueChanged += AdditionalDataChanged;
        item = GetComponent<StreamOverlayDragableWithText>();
    }

    private void NameChanged(string prevName, string newName) {
        if (prevName.Equals(newName)) {
            return;
        }
        item.Init(newName, newName);
    }

    /// <summary>
    /// The data must be integer text, because int.Parse throws on anything else.
    /// </summary>
    private void AdditionalDataChanged(string prevData, string newData) {
        if (prevData.Equals(newData)) {
            return;
        }

        ((TwitchBit)item).Init(displayName.Value, displayName.Value, int.Parse(newData));
    }
}
