/*
 * Chainable extension methods set the color or texture of RawImages under a GameObject, either
 * once or recomputed from a generator. The generator overloads apply their value at once, then
 * again each time one of the listed signal types fires, through
 * ExtGameObjectUIText.SubscribeUntilDestroyed, which ties each subscription to the root object's
 * lifetime. Every method returns the same GameObject so calls can be chained.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public static class ExtGameObjectUIImages {

    [NotNull]
    public static GameObject UIColorImage([NotNull] this GameObject gameObject, Color color) {
        gameObject.GetComponentInChildrenNotNull<RawImage>().color = color;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIColorImage([NotNull] this GameObject gameObject, [NotNull] Func<Color> colorgen, [NotNull] [ItemNotNull] params Type[] triggers) {
        WelmeraButton mb = gameObject.GetComponent<WelmeraButton>();
        if (mb != null) {
            foreach (Type triggertype in triggers) {
                ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                    Color c = colorgen();
                    if (mb != null) {
                        mb.activeColor = c;
                    }
                });
            }
        }

        foreach (RawImage ri in gameObject.GetComponentsInChildren<RawImage>().NN("?")) {
            ri.color = colorgen();
            foreach (Type triggertype in triggers) {
                ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                    Color c = colorgen();
                    // The Unity null checks skip objects already destroyed before the releaser
                    // unsubscribes, and the comparison avoids rewriting an unchanged color.
                    if (gameObject != null && ri != null && c != ri.color) {
                        ri.color = c;
                    }
                });
            }
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIIconName([NotNull] this GameObject gameObject, [NotNull] Func<String> texturegen, [NotNull] [ItemNotNull] params Type[] triggers) {
        RawImage ri = gameObject.GetComponentInChildrenNotNull<RawImage>();
        ri.texture = IconTextureBuffer.Get(texturegen());

        foreach (Type triggertype in triggers) {
            ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                if (gameObject != null && ri != null) {
                    ri.texture = IconTextureBuffer.Get(texturegen());
                }
            });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIIconSize([NotNull] this GameObject gameObject, int size) {
        // The size applies to both axes, so 32 gives a 32 by 32 icon, and it is set on the
        // RawImage's RectTransform, not the root's.
        gameObject.GetComponentInChildrenNotNull<RawImage>().GetComponentNotNull<RectTransform>().sizeDelta = Vector2.one * size;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIIcon([NotNull] this GameObject gameObject, [CanBeNull] String iconname) {
        // A null name leaves the current texture in place, whereas the Texture overload below
        // assigns null and so clears the image.
        if (iconname != null) {
            gameObject.GetComponentInChildrenNotNull<RawImage>().texture = IconTextureBuffer.Get(iconname);
        }
        return gameObject;
    }

    [NotNull]
    public static GameObject UIIcon([NotNull] this GameObject gameObject, [CanBeNull] Texture icon) {
        // Plain GetComponentInChildren is used here, so an object without a RawImage is returned
        // untouched.
        RawImage rawImage = gameObject.GetComponentInChildren<RawImage>();
        if (rawImage != null) {
            rawImage.texture = icon;
        }
        return gameObject;
    }

    [NotNull]
    public static GameObject UIIconTex([NotNull] this GameObject gameObject, [NotNull] Func<Texture> texturegen, [NotNull] [ItemNotNull] params Type[] triggers) {
        RawImage ri = gameObject.GetComponentInChildrenNotNull<RawImage>();
        // The RawImage's own GameObject is captured for the liveness check in the handler, and the
        // generator runs on each signal before that check.
        GameObject rigo = ri.gameObject;
        ri.texture = texturegen();

        foreach (Type triggertype in triggers) {
            ExtGameObjectUIText.SubscribeUntilDestroyed(gameObject, triggertype, _ => {
                Texture tex = texturegen();
                if (rigo != null && ri != null) {
                    ri.texture = tex;
                }
            });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIRawImageColoring([NotNull] this GameObject gameObject, bool active) {
        gameObject.GetComponentInChildrenNotNull<WelmeraButton>().colorRawImage = active;
        return gameObject;
    }
}
