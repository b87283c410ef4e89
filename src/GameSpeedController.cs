/*
 * One speed button. Clicking it sets GameSpeed to this button's speed. Its highlight is lit while
 * the time scale is within 0.01 of that speed, and it is refreshed at injection, every second and
 * on each GameSpeed change. It also records window focus in FocusState and pauses on focus loss
 * when the player setting asks for that.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class GameSpeedController : MonoBehaviour
{
    [Inject, NotNull] private GameSpeed gameSpeed;
    [Inject, NotNull] private PlayerSettings settings;

    [NotNull] private WelmeraButton button;

    public float speed;

    [Inject]
    private void Init([JetBrains.Annotations.NotNull] EverySecondManager everySecondManager)
    {
        var temp = GetComponent<WelmeraButton>();
        if (temp == null)
        {
            throw new ArgumentNullException("welmeraButton");

        }

        this.button = temp;
        this.button.onClicked.AddListener(
            () =>
            {
                // The click listener reads speed when clicked, so a later change to speed in the
                // inspector takes effect.
                this.gameSpeed?.Set(this.speed);
            }
        );

        UpdateSelectedState();
        everySecondManager.Register(this.UpdateSelectedState, this.gameObject, "UpdateSpeedButtonState");

        // With runInBackground off, Unity stops updating the player while the window is unfocused.
        Application.runInBackground = false;
        
    }

    private void
        OnApplicationFocus(bool hasFocus) // This function is called when the game is focused/unfocused by the player
    {
        FocusState.Active = hasFocus;
        // Only pauses when the game is running, so losing focus while already paused keeps the
        // stored resume speed.
        if (settings != null &&
            settings.PauseOnDefocus && gameSpeed != null && !hasFocus && Time.timeScale > 0.0f)
        {
            gameSpeed.Pause();
        }
    }

    public void UpdateSelectedState()
    {
        if (this != null && this.button != null)
        {
            this.button.SetButtonHighlighted(Math.Abs(Time.timeScale - this.speed) < 0.01f);
        }
    }
}
