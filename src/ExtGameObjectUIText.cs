/*
 * Chainable extension methods for TextMeshPro text, input fields and a generated progress bar,
 * plus the signal subscription helper that the other UI extension classes share. The dynamic
 * setters evaluate their generator at once, then again whenever a listed Zenject signal type fires
 * on the SignalBus resolved from ExtInjection.activeContainer. SubscribeUntilDestroyed records one
 * unsubscribe action per subscription in a SignalReleaser component on the owner. That component's
 * OnDestroy runs them all, so the handlers live as long as the owning GameObject.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public static class ExtGameObjectUIText {

    [NotNull]
    public static GameObject UIInputFieldOnEndEdit([NotNull] this GameObject gameObject, [NotNull] UnityAction<String> function) {
        // onEndEdit fires when the user finishes editing, such as on submit or loss of focus.
        // UIInputFieldOnEdit below hooks onValueChanged, which fires on every change to the text.
        gameObject.GetComponentInChildrenNotNull<TMP_InputField>().onEndEdit?.AddListener(function);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIInputFieldOnEdit([NotNull] this GameObject gameObject, [NotNull] UnityAction<String> function) {
        gameObject.GetComponentInChildrenNotNull<TMP_InputField>().onValueChanged?.AddListener(function);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIText([NotNull] this GameObject gameObject, [NotNull] Func<String> textgen, [NotNull] [ItemNotNull] params Type[] triggers) {
        TextMeshProUGUI text = gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>();
        text.text = textgen();

        foreach (Type triggertype in triggers) {
            SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                String t = textgen();
                // The generator runs on every signal, but the text is only reassigned when it
                // differs, and never once the object or component has been destroyed.
                if (gameObject != null && text != null && t != text.text) {
                    text.text = t;
                }
            });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIColorText([NotNull] this GameObject gameObject, Color color) {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().color = color;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIText([NotNull] this GameObject gameObject, [CanBeNull] String newtext) {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().text = newtext;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextMargin([NotNull] this GameObject gameObject, Vector4 margins) {
        // The Vector4 follows TextMeshPro's left, top, right, bottom margin order.
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().margin = margins;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextEnableWrapping([NotNull] this GameObject gameObject) {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().enableWordWrapping = true;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextParagraphSpacing([NotNull] this GameObject gameObject, float spacing) {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().paragraphSpacing = spacing;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextMargin([NotNull] this GameObject gameObject, float spacing) {
        // The same spacing is applied to all four sides, so 4 gives (4, 4, 4, 4).
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().margin = new Vector4(spacing, spacing, spacing, spacing);
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextWidth([NotNull] this GameObject gameObject, float width, bool autoSize = false) {
        TextMeshProUGUI textcomponent = gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>();
        if (textcomponent == null) {
            throw new NullReferenceException(nameof(textcomponent));
        }
        // With autoSize true, TextMeshPro resizes the text container to fit its content.
        textcomponent.autoSizeTextContainer = autoSize;
        RectTransform rt = textcomponent.GetComponent<RectTransform>();
        if (rt == null) {
            throw new ArgumentNullException("rectTransform");
        }
        // Only the x of sizeDelta is replaced, so the current height is kept.
        Vector2 sizeDelta = rt.sizeDelta;
        sizeDelta.x = width;
        rt.sizeDelta = sizeDelta;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIInputFieldText([NotNull] this GameObject gameObject, [NotNull] Func<String> textgen, [NotNull] [ItemNotNull] params Type[] triggers) {
        TMP_InputField text = gameObject.GetComponentInChildrenNotNull<TMP_InputField>();
        text.text = textgen();

        foreach (Type triggertype in triggers) {
            SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                // Unlike in UIText, the generator is only called while the object and the field
                // still exist, and unchanged text is not reassigned.
                if (gameObject != null && text != null) {
                    String t = textgen();
                    if (t != text.text) {
                        text.text = t;
                    }
                }
            });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIColorText([NotNull] this GameObject gameObject, [NotNull] Func<Color> colorgen, [NotNull] [ItemNotNull] params Type[] triggers) {
        // Every TextMeshProUGUI under the object gets its own color and its own handler per
        // trigger.
        foreach (TextMeshProUGUI text in gameObject.GetComponentsInChildren<TextMeshProUGUI>().NN("?")) {
            text.color = colorgen();
            foreach (Type triggertype in triggers) {
                SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                    Color c = colorgen();
                    if (gameObject != null && text != null && c != text.color) {
                        text.color = colorgen();
                    }
                });
            }
        }

        return gameObject;
    }

    /// <summary>
    /// Progress Bar
    /// 
    /// valuegen is < 0.01 is invisible;
    /// AFFECTS WIDTH!!!!
    /// </summary>
    [NotNull]
    public static GameObject UIProgressBar([NotNull] this GameObject gameObject, [NotNull] Func<float> valgen, [NotNull] [ItemNotNull] params Type[] triggers) {
        // The bar is sized from the parent's sizeDelta at setup, so a parent 200 wide gives a
        // 160-wide background and a 140-wide maximum foreground. Later resizes of the parent do
        // not rescale it.
        RectTransform parentrt = gameObject.GetComponentNotNull<RectTransform>();

        GameObject barbg = new GameObject("ProgressBar BG");
        barbg.SetParent(gameObject, true);
        RectTransform rtbg = barbg.AddComponentNotNull<RectTransform>();
        barbg.AddComponentNotNull<Image>().color = UIRepo.COLORIMPOSSIBLE;
        rtbg.localScale = Vector3.one;
        rtbg.pivot = new Vector2(0.5f, 0);
        rtbg.sizeDelta = new Vector2(parentrt.sizeDelta.x * 0.8f, 4);
        Vector2 anchorpos = rtbg.anchoredPosition = rtbg.anchorMax = rtbg.anchorMin = new Vector2(0.5f, 0);
        // ignoreLayout keeps parent layout groups from positioning the bar, so the explicit local
        // position 24 units below the parent's pivot holds.
        barbg.AddComponentNotNull<LayoutElement>().ignoreLayout = true;
        rtbg.localPosition = Vector3.zero + 24f * Vector3.down;

        GameObject barfg = new GameObject("ProgressBar FG");
        barfg.SetParent(gameObject, true);
        RectTransform rtfg = barfg.AddComponentNotNull<RectTransform>();
        barfg.AddComponentNotNull<Image>().color = UIRepo.COLORACTIVETEXT;
        rtfg.localScale = Vector3.one;
        rtfg.pivot = new Vector2(0.5f, 0);
        rtfg.sizeDelta = new Vector2(parentrt.sizeDelta.x * 0.7f, 4);
        anchorpos = rtfg.anchoredPosition = rtfg.anchorMax = rtfg.anchorMin = new Vector2(0.5f, 0);
        barfg.AddComponentNotNull<LayoutElement>().ignoreLayout = true;
        rtfg.localPosition = Vector3.zero + 24f * Vector3.down;

        float totalwidth = parentrt.sizeDelta.x * 0.7f;
        // The foreground starts at zero width, and no value is read until the first signal, so
        // until then only the background strip shows.
        rtfg.sizeDelta = new Vector2(0, 4);

        foreach (Type triggertype in triggers) {
            SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                float val = valgen();
                if (barbg != null && barbg.gameObject != null && barfg != null && barfg.gameObject != null) {
                    if (val < 0.01f) {
                        barbg.gameObject.SetActive(false);
                        barfg.gameObject.SetActive(false);
                    } else {
                        barbg.gameObject.SetActive(true);
                        barfg.gameObject.SetActive(true);
                        // The width is clamped between 1 and totalwidth. With totalwidth 140, a
                        // value of 0.5 gives 70 and a value of 2 gives 140.
                        float newWidth = Mathf.Min(Mathf.Max(1, totalwidth * val), totalwidth);
                        rtfg.sizeDelta = new Vector2(newWidth, 4);
                        // Because the pivot is centered horizontally, the bar shifts left by half
                        // the missing width to keep its left edge fixed: a width of 70 out of 140
                        // moves it 35 to the left.
                        rtfg.localPosition = (Vector3.zero + (totalwidth - newWidth) / 2f * Vector3.left) + 24f * Vector3.down;
                    }
                }
            });
        }

        return gameObject;
    }

    /// <summary>
    /// One releaser per owner holds the unsubscribe actions for every subscription made against
    /// that GameObject, and it clears the list after running them.
    /// </summary>
    private class SignalReleaser : MonoBehaviour {
        public readonly List<Action> releases = new List<Action>();

        private void OnDestroy() {
            foreach (Action release in releases) {
                release();
            }
            releases.Clear();
        }
    }

    /// <summary>
    /// Subscribes the handler to the signal until the owner is destroyed.
    /// </summary>
    internal static void SubscribeUntilDestroyed([NotNull] GameObject owner, [NotNull] Type triggertype, [NotNull] Action<object> handler) {
        // The bus is resolved at subscribe time and captured in the release lambda, so
        // unsubscription targets this same bus even if the active container changes later.
        SignalBus bus = ExtInjection.activeContainer.NN("AC").Resolve<SignalBus>();
        bus.Subscribe(triggertype, handler);
        SignalReleaser releaser = owner.GetComponent<SignalReleaser>();
        // An existing releaser is reused, so many subscriptions on one object share a single
        // component.
        if (releaser == null) {
            releaser = owner.AddComponent<SignalReleaser>();
        }
        // TryUnsubscribe does not throw if the handler is no longer subscribed when the owner is
        // destroyed.
        releaser.releases.Add(() => bus.TryUnsubscribe(triggertype, handler));
    }
}
