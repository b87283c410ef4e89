/*
 * Gates keyboard input each frame: Cancel always reaches InputManager, while hotkeys are polled
 * and the master camera's rotation input is enabled only while keysLocked is false. Registered
 * input fields set keysLocked on focus, so typing does not trigger hotkeys.
 */
using System.Linq;
using Cinemachine;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, scene: 1)]
public class KeyLockManager : MonoBehaviour
{
    public bool keysLocked;

    /// <summary>
    /// Starts true, so with keysLocked false the first Update that finds an EventSystem unlocks
    /// rotation.
    /// </summary>
    public bool cameraRotationLocked = true;

    private EventSystem eventSystem;

    [CanBeNull]
    [Inject]
    private HotkeyManager hotkeyManager;

    [CanBeNull]
    [InjectOptional]
    private InputManager inputManager;

    private void Start()
    {
        eventSystem = EventSystem.current;
    }

    public void SetKeysLocked(bool v)
    {
        keysLocked = v;
        SetCameraRotationLocked(v);
    }

    private void SetCameraRotationLocked(bool v)
    {
        if (cameraRotationLocked != v)
        {
            cameraRotationLocked = v;
            CameraRotationSync[] array = FindObjectsOfType<CameraRotationSync>().NN("?").ToArray();
            foreach (CameraRotationSync cameraRotationSync in array)
            {
                CinemachineOrbitalTransposer cam = cameraRotationSync.cam;
                if (cameraRotationSync.master && cam != null)
                {
                    // Clearing the axis name stops input reading; zeroing the value stops leftover
                    // spin.
                    cam.m_XAxis.m_InputAxisName = (cameraRotationLocked ? null : "RotateCamera");
                    if (cameraRotationLocked)
                    {
                        cam.m_XAxis.m_InputAxisValue = 0f;
                    }
                }
            }
        }
    }

    private void Update()
    {
        if (Input.GetButtonDown("Cancel") && inputManager != null)
        {
            inputManager.CancelByHotkey();
        }
        if (!keysLocked && hotkeyManager != null)
        {
            hotkeyManager.CheckKeys();
        }
        // Listeners in RegisterInputField write keysLocked directly, so camera rotation follows
        // them only through this call, and only if an EventSystem existed at Start.
        if (eventSystem != null)
        {
            SetCameraRotationLocked(keysLocked);
        }
    }

    /// <summary>
    /// Deselect, end edit and submit all unlock, so any way of leaving the field restores hotkeys.
    /// </summary>
    public void RegisterInputField([NotNull] TMP_InputField inputfield)
    {
        inputfield.onSelect?.AddListener(delegate
        {
            keysLocked = true;
        });
        inputfield.onDeselect?.AddListener(delegate
        {
            keysLocked = false;
        });
        inputfield.onEndEdit?.AddListener(delegate
        {
            keysLocked = false;
        });
        inputfield.onSubmit?.AddListener(delegate
        {
            keysLocked = false;
        });
    }
}
