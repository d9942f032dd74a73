/*
 * A cheer object: it picks one of three prefabs by bit count, scales itself by the formula noted
 * on Init, and shows the count above the name when initialised.
 */
using UnityEngine;

public class TwitchBit : StreamOverlayDragableWithText
{
    [SerializeField]
    GameObject bits1Prefab = null;
    [SerializeField]
    GameObject bits100Prefab = null;
    [SerializeField]
    GameObject bits1000Prefab = null;

    int bitsUsed = 0;

    // bits1 = 1
    // bits100 = 10
    // bits1000 = 100
    // size = 0.07 + 0.3 * sqrt(bits / (99 * cost)) -> max 0.5
    public void Init( string viewerName, string displayName, int bitsUsed )
    {
        this.bitsUsed = bitsUsed;
        GameObject bitsPrefab;
        float bitCostPerTreat;
        if (bitsUsed >= 1000)
        {
            bitsPrefab = bits1000Prefab;
            bitCostPerTreat = 100.0f;
        }
        else if (bitsUsed >= 100)
        {
            bitsPrefab = bits100Prefab;
            bitCostPerTreat = 10.0f;
        }
        else
        {
            bitsPrefab = bits1Prefab;
            bitCostPerTreat = 1.0f;
        }
        // The cost variable is reused to hold the scale. For 50 bits, sqrt(50 / 99) ≈ 0.711,
        // giving a scale of 0.07 + 0.213 ≈ 0.283, and 500 bits at cost 10 give the same. The 0.5
        // cap is reached only from about 20,340 bits.
        bitCostPerTreat = Mathf.Min(0.5f, 0.07f + 0.3f * Mathf.Sqrt(bitsUsed / (99.0f * bitCostPerTreat)));
        Instantiate(bitsPrefab, transform);
        transform.localScale = Vector3.one * bitCostPerTreat;
        showTextOnInit = true;
        Init(viewerName, displayName);
    }

    protected override void GenerateText()
    {
        uiText.text = bitsUsed.ToString() + " Bits\n" + displayName;
    }
}
