/*
 * Controls game speed through Time.timeScale. Pause and Toggle store the last nonzero scale in
 * togglespeed so that Toggle can resume at that speed, and Set applies a chosen speed. Each call
 * ends by refreshing the highlight on every GameSpeedController.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class GameSpeed
{
    [Inject, NotNull] private SignalBus signalBus;

    private float togglespeed;

    public void Pause()
    {
        // A scale within 0.01 of zero counts as paused, so a second Pause keeps the stored speed
        // instead of overwriting it with 0.
        if (Math.Abs(Time.timeScale) > 0.01f)
        {
            this.togglespeed = Time.timeScale;
            Time.timeScale = 0f;
        }

        this.UpdateButtons();
    }

    public void Toggle()
    {
        if (Math.Abs(Time.timeScale) < 0.01f)
        {
            Time.timeScale = this.togglespeed;
        }
        else
        {
            this.togglespeed = Time.timeScale;
            Time.timeScale = 0f;
        }

        this.UpdateButtons();
    }

    public void Set(float speed)
    {
        Time.timeScale = speed;
        // Caps the frame delta at 1/15 second, so one slow frame never advances the game by more
        // than that.
        Time.maximumDeltaTime = 0.06666667f;

        this.UpdateButtons();
    }

     private void UpdateButtons()
     {
         foreach (GameSpeedController c in UnityEngine.Object.FindObjectsOfType<GameSpeedController>().NN("?"))
         {
             c.UpdateSelectedState();
         }
     }
}
