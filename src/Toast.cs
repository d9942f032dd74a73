/*
 * A toast entry that opens with a height animation, lives 15 seconds and removes itself through
 * Toaster. Awake takes the image from child 0 and the text from the first child of child 1. It
 * records the image's preferred height and shrinks both elements to 10, and Update grows them back
 * frame by frame. The SetToast variants optionally load a sprite from Resources before setting the
 * text, and the sprite is unloaded on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Toast : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Height gained per second while growing: with a recorded target of 74, going from 10 takes
    /// (74 - 10) / 96 ≈ 0.67 s.
    /// </summary>
    public static byte ANIMATION_SPEED = 96;
    private static byte LIFE_TIME = 15;

    private Image image;
    private Text text;
    private string textKey;
    private string textKeySecondary;
    private string freeText;
    private Sprite sprite;
    private string spritePath;
    private float preferredHeightTarget;
    public bool grown = false;
    private float lifeTime;

    void Awake()
    {
        image = transform.GetChild(0).gameObject.GetComponent<Image>();
        text = transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>();
        sprite = image.sprite;

        LayoutElement layoutElementImage = image.GetComponent<LayoutElement>();
        preferredHeightTarget = layoutElementImage.preferredHeight;
        layoutElementImage.preferredHeight = 10.0f;

        LayoutElement layoutElementText = text.GetComponent<LayoutElement>();
        layoutElementText.preferredHeight = 10.0f;

        lifeTime = LIFE_TIME;
    }

    private void Update()
    {
        if (!grown)
        {
            Grow();
        }

        // RemoveToast runs only on the frame lifeTime crosses zero; after that the value stays at
        // or below zero and the branch is skipped.
        if (lifeTime > 0.0f)
        {
            lifeTime -= Time.deltaTime;
            if (lifeTime <= 0.0f)
            {
                Toaster.RemoveToast(this);
            }
        }
    }

    public void SetToast(Sprite sprite, string textKey)
    {
        // A null sprite keeps the stored sprite for later unloading but still clears the image.
        if (sprite != null)
        {
            this.sprite = sprite;
        }
        image.sprite = sprite;
        SetToast(textKey);
    }

    public void SetToast(string spritePath, string textKey)
    {
        this.spritePath = spritePath;
        LoadSprite();
        SetToast(textKey);
    }

    public void SetToastWithSecondaryKey(string spritePath, string textKey, string textKeySecondary)
    {
        this.spritePath = spritePath;
        LoadSprite();
        SetToastWithSecondaryKey(textKey, textKeySecondary);
    }

    public void SetToastWithFreeText(string spritePath, string textKey, string freeText)
    {
        this.spritePath = spritePath;
        LoadSprite();
        SetToastWithFreeText(textKey, freeText);
    }

    public void SetToast(string textKey)
    {
        this.textKey = textKey;
        Localize();
    }

    public void SetToastWithSecondaryKey(string textKey, string textKeySecondary)
    {
        this.textKey = textKey;
        this.textKeySecondary = textKeySecondary;
        Localize();
    }

    public void SetToastWithFreeText(string textKey, string freeText)
    {
        this.textKey = textKey;
        this.freeText = freeText;
        Localize();
    }

    public void LoadSprite()
    {
        if (spritePath == null)
        {
            Debug.Log("Toast loadSprite: Sprite path is null!");
            return;
        }
        Debug.Log("Toast load Sprite: " + spritePath);
        sprite = Resources.Load<Sprite>(spritePath);
        image.sprite = sprite;
    }

    public void UnloadSprite()
    {
        image.sprite = null;
        if (sprite != null)
        {
            if (spritePath != null)
            {
                Debug.Log("Toast unloadSprite: " + spritePath);
            }
            Resources.UnloadAsset(sprite);
            sprite = null;
        }
    }

    private void Grow()
    {
        LayoutElement layoutElementImage = transform.GetChild(0).GetComponent<LayoutElement>();
        LayoutElement layoutElementText = transform.GetChild(1).GetChild(0).GetComponent<LayoutElement>();
        layoutElementImage.preferredHeight += ANIMATION_SPEED * Time.deltaTime;
        // Clamps to the height Awake recorded and stops further growth; the text element always
        // copies the image height.
        if (layoutElementImage.preferredHeight > preferredHeightTarget)
        {
            layoutElementImage.preferredHeight = preferredHeightTarget;
            grown = true;
        }
        layoutElementText.preferredHeight = layoutElementImage.preferredHeight;
    }

    public void Localize()
    {
        // The text is the key itself. A secondary key is appended on a new line and wins over free
        // text, which is appended only when there is no secondary key.
        if (textKey != null)
        {
            text.text = textKey;
            if (text.text == "")
            {
                text.text = textKey;
            }
        }

        if (textKeySecondary != null)
        {
            string textSecondary = textKeySecondary;
            if (textSecondary == "")
            {
                textSecondary = textKeySecondary;
            }
            text.text += "\n" + textSecondary;
        }else if( freeText != null)
        {
            text.text += "\n" + freeText;
        }

        Debug.Log("Toast: " + text.text);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Zeroing lifeTime keeps Update from calling RemoveToast again for this toast.
        lifeTime = 0.0f;
        Toaster.RemoveToast(this);
    }

    private void OnDestroy()
    {
        UnloadSprite();
    }
}
