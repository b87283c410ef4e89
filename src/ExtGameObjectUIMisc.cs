/*
 * Chainable extension methods configure a WelmeraButton-based UI element: click behavior,
 * tooltips, active, enabled, warning and highlighted states, and layout changes to named children
 * and height. The state setters either apply a value once or evaluate a predicate at once and
 * again whenever a listed signal type fires. They subscribe through
 * ExtGameObjectUIText.SubscribeUntilDestroyed, so the handlers are released when the root
 * GameObject is destroyed. UIActive and UIHighlighted track the first button found in the
 * hierarchy, while UIEnabled and UIWarning update every button.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = System.Object;

public static class ExtGameObjectUIMisc {
    [NotNull]
    public static GameObject UISuppressClickSound([NotNull] this GameObject gameObject) {
        gameObject.GetComponentNotNull<WelmeraButton>().PlaySoundOnClick = false;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIAction([NotNull] this GameObject gameObject, [NotNull] UnityEngine.Events.UnityAction action) {
        // The listener is added to the existing onClicked event, so repeated calls stack actions
        // rather than replacing them. Both this and hasAction use the button on this exact object,
        // not on a child.
        gameObject.GetComponentNotNull<WelmeraButton>().onClicked.AddListener(action);
        gameObject.GetComponentNotNull<WelmeraButton>().hasAction = true;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITooltip([NotNull] this GameObject gameObject, [NotNull] Func<ToolTipInfo> tooltipgen, Vector3 position = default, Vector3 pivot = default, Vector2 anchor = default) {
        gameObject.AddComponentInject<ToolTipShower>().Init(tooltipgen, null, position, pivot, anchor);
        return gameObject;
    }

    [NotNull]
    public static GameObject UITooltip([NotNull] this GameObject gameObject, [NotNull] String tooltipgen, Vector3 position = default, Vector3 pivot = default, Vector2 anchor = default) {
        // The fixed string is wrapped in a generator that builds a new ToolTipInfo each time it is
        // invoked.
        gameObject.AddComponentInject<ToolTipShower>().Init(() => new ToolTipInfo(tooltipgen), null, position, pivot, anchor);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIActive([NotNull] this GameObject gameObject, bool boolCondition = true) {
        gameObject.GetComponentInChildrenNotNull<WelmeraButton>().SetActive(boolCondition);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIActive([NotNull] this GameObject gameObject, [NotNull] Func<Boolean> activefunction, [NotNull] [ItemNotNull] params Type[] triggers) {
        WelmeraButton button = gameObject.GetComponentInChildrenNotNull<WelmeraButton>();
        button.SetActive(activefunction.Invoke());

        foreach (Type triggertype in triggers) {
            // The subscription is removed when the object is destroyed; until then the Unity null
            // check below stops the handler from touching a destroyed button.
            ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                if (gameObject != null && button != null) {
                    button.SetActive(activefunction.Invoke());
                }
            });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIEnabled([NotNull] this GameObject gameObject, [NotNull] Func<Boolean> enabledfunction, [ItemNotNull] [NotNull] params Type[] triggers) {
        // Each button under the object gets the predicate's current result and its own
        // subscription per trigger, so the predicate runs once per button on every signal. Null
        // entries in triggers are skipped.
        foreach (WelmeraButton button in gameObject.GetComponentsInChildren<WelmeraButton>().NN("GetComponentsInChildren").NotNull()) {
            button.SetButtonEnabled(enabledfunction.Invoke());

            foreach (Type triggertype in triggers) {
                if (triggertype != null) {
                    ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                        if (gameObject != null && button != null) {
                            button.SetButtonEnabled(enabledfunction.Invoke());
                        }
                    });
                }
            }
        }

        return gameObject;
    }
    [NotNull]
    public static GameObject UIWarning([NotNull] this GameObject gameObject, [NotNull] Func<Boolean> enabledfunction, [NotNull] [ItemNotNull] params Type[] triggers) {
        // This follows the same per-button pattern as UIEnabled: each button evaluates the
        // predicate separately, and null trigger types are ignored.
        foreach (WelmeraButton button in gameObject.GetComponentsInChildren<WelmeraButton>().NN("GetComponentsInChildren").NotNull()) {
            button.SetWarning(enabledfunction.Invoke());

            foreach (Type triggertype in triggers) {
                if (triggertype != null) {
                    ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                        if (gameObject != null && button != null) {
                            button.SetWarning(enabledfunction.Invoke());
                        }
                    });
                }
            }
        }

        return gameObject;
    }
    [NotNull]
    public static GameObject UIHighlighted([NotNull] this GameObject gameObject, [NotNull] Func<Boolean> highlightedfunction, [NotNull] [ItemNotNull] params Type[] triggers) {
        // Only the first button in the hierarchy is tracked, unlike in UIEnabled and UIWarning.
        WelmeraButton button = gameObject.GetComponentInChildrenNotNull<WelmeraButton>();
        button.SetButtonHighlighted(highlightedfunction.Invoke());

        foreach (Type triggertype in triggers) {
            ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                if (gameObject != null && button != null) {
                    button.SetButtonHighlighted(highlightedfunction.Invoke());
                }
            });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIDisableBackground([NotNull] this GameObject gameObject) {
        if (gameObject == null) {
            throw new ArgumentNullException(nameof(gameObject));
        }
        // Transform.Find with a plain name searches only direct children, so the child must be
        // named exactly Background and sit directly under this object.
        gameObject.transform.NN("?").Find("Background").NN("?").gameObject.SetActive(false);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIDisableHighlight([NotNull] this GameObject gameObject) {
        if (gameObject == null) {
            throw new ArgumentNullException(nameof(gameObject));
        }
        // The Highlight child is looked up under RealTransform rather than transform; otherwise
        // this matches UIDisableBackground.
        gameObject.RealTransform().NN("?").Find("Highlight").NN("?").gameObject.SetActive(false);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIOverrideHeight([NotNull] this GameObject gameObject, float height) {
        // The ContentSizeFitter is removed first so it cannot resize the RectTransform back after
        // the fixed size below is applied.
        gameObject.SafeRemoveComponent<ContentSizeFitter>();

        // The width is fixed at 280 whatever it was before; only the height comes from the
        // argument.
        gameObject.GetComponentNotNull<RectTransform>().sizeDelta = new Vector2(280, height);

        // preferredHeight on the LayoutElement makes parent layout groups reserve the same height
        // that sizeDelta sets directly.
        gameObject.AddSingleComponent<LayoutElement>().preferredHeight = height;

        foreach (TMPro.TextMeshProUGUI text in gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>().NN("?")) {
            if (text != null) {
                RectTransform rt = text.GetComponent<RectTransform>();
                if (rt != null) {
                    // Only the y of the text's size is replaced, so each text keeps its own width
                    // while matching the new height.
                    Vector2 pos = rt.sizeDelta;
                    pos.y = height;
                    rt.sizeDelta = pos;
                }
            }

            text.gameObject.AddSingleComponent<LayoutElement>().preferredHeight = height;
        }

        return gameObject;
    }
}
