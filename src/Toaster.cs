/*
 * Manages a stack of toast notifications under the object tagged "Toaster". Static calls
 * instantiate a toast from the prefab, parent it to that object and track it. Removal happens in
 * two stages. RemoveToast queues a toast and sets its grown flag, and Update then shrinks each
 * queued toast's layout height frame by frame. Once the height drops below 10, DestroyToast takes
 * the toast out of both lists and destroys it. When more than six toasts are live, the oldest one
 * not already leaving is queued.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Toaster : MonoBehaviour {

    /// <summary>
    /// All live toasts in creation order, including those that are shrinking away.
    /// </summary>
    private List<Toast> toasts = new List<Toast>();
    /// <summary>
    /// Toasts being animated out. RemoveToast adds a toast here at most once.
    /// </summary>
    private List<Toast> toastsToRemove = new List<Toast>();
    private const byte MAX_TOAST_NUMBER = 6;
    public GameObject toastPrefab;
    private void Update() {
        // Toasts to destroy are collected first, because DestroyToast removes entries from
        // toastsToRemove while the loop is iterating it.
        List<Toast> toastsToDestroy = new List<Toast>();
        foreach(Toast toast in toastsToRemove) {
            // Expects the prefab layout: the first child holds the image LayoutElement, and the
            // second child's first child holds the text one.
            LayoutElement imageElement = toast.transform.GetChild(0).GetComponent<LayoutElement>();
            LayoutElement textElement = toast.transform.GetChild(1).GetChild(0).GetComponent<LayoutElement>();
            imageElement.preferredHeight -= global::Toast.ANIMATION_SPEED * Time.deltaTime;
            // The text height follows the image height, so both collapse together.
            textElement.preferredHeight = imageElement.preferredHeight;
            if(imageElement.preferredHeight < 10f) {
                toastsToDestroy.Add(toast);
            }
        }
        foreach(Toast toastToDestroy in toastsToDestroy) {
            DestroyToast(toastToDestroy);
        }
    }
    /// <summary>
    /// No toast is shown when CreateToast returns null.
    /// </summary>
    public static void Toast(string textKey) {
        Toast newToast = CreateToast(textKey);
        if (newToast != null) {            
            newToast.SetToast(textKey);
        }
    }
    public static void Toast(Sprite sprite, string textKey) {
        Toast newToast = CreateToast(textKey);
        if (newToast != null) {
            newToast.SetToast(sprite, textKey);
        }
    }
    public static void RemoveToast(Toast toast) {
        // Does nothing when no object has the tag or it has no Toaster component. A second call
        // for the same toast is ignored.
        GameObject toaster = GameObject.FindWithTag("Toaster");
        if(toaster != null) {
            Toaster toasterComponent = toaster.GetComponent<Toaster>();
            if(toasterComponent != null && !toasterComponent.toastsToRemove.Contains(toast)) {
                toasterComponent.toastsToRemove.Add(toast);
                toast.grown = true;
            }
        }
    }
    public void DestroyToast(Toast toast) {
        toasts.Remove(toast);
        toastsToRemove.Remove(toast);
        Destroy(toast.gameObject);
    }
    private static Toast CreateToast(string name) {
        Toaster toaster = GameObject.FindWithTag("Toaster").GetComponent<Toaster>();
        if (toaster != null) {
            Toast newToast = Instantiate(toaster.toastPrefab).GetComponent<Toast>();
            newToast.name = "Toast (" + name + ")";
            // The local transform is reset after parenting, so the toast sits at the Toaster's
            // origin with unit scale whatever the prefab held.
            newToast.transform.SetParent(toaster.transform);
            RectTransform newToastRectTransform = newToast.GetComponent<RectTransform>();
            newToastRectTransform.localScale = Vector3.one;
            newToastRectTransform.localRotation = Quaternion.identity;
            newToastRectTransform.localPosition = Vector3.zero;
            toaster.toasts.Add(newToast);
            // The seventh live toast triggers removal of the oldest one. That toast stays in
            // toasts until its shrink animation finishes.
            if(toaster.toasts.Count > MAX_TOAST_NUMBER) {
                toaster.RemoveOldestToast();
            }
            return newToast;
        } else {
            return null;
        }
    }
    /// <summary>
    /// Walks the toasts oldest first and queues the first one not already queued. If every toast is
    /// already leaving, nothing happens.
    /// </summary>
    public void RemoveOldestToast() {
        byte removedToastIndex = 0;
        while(removedToastIndex < toasts.Count) {
            Toast toastToRemove = toasts[removedToastIndex++];
            if(!toastsToRemove.Contains(toastToRemove)) {
                RemoveToast(toastToRemove);
                break;
            }
        }
    }
    /// <summary>
    /// Forwards to every tracked toast, including those that are shrinking away.
    /// </summary>
    public void Localize() {
        foreach(Toast toast in toasts) {
            toast.Localize();
        }
    }
}
