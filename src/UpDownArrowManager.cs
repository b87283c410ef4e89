/*
 * Each frame, creates the up and down indication arrows once the InputManager has a current
 * action. It then places them at the positions that action reports. An arrow is hidden when its
 * position is null, and both are hidden when there is no current action.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 1, false)]
public class UpDownArrowManager : MonoBehaviour
{
	public void Update()
	{
		this.CreateArrowsIfPossible();
		this.UpdateArrows();
	}

	private void UpdateArrows()
	{
		// Before the arrows are created both are null, and nothing happens.
		if (this.up != null && this.down != null)
		{
			if (this.inputManager != null && this.inputManager.currentAction != null)
			{
				// Positions are re-read every frame, so the arrows follow the current action as it
				// changes.
				Vector3? vector = this.inputManager.currentAction.UpArrowPosition();
				if (vector != null)
				{
					this.up.SetActive(true);
					if (this.up.transform != null)
					{
						this.up.transform.position = vector.Value;
					}
				}
				else
				{
					this.up.SetActive(false);
				}
				Vector3? vector2 = this.inputManager.currentAction.DownArrowPosition();
				if (vector2 != null)
				{
					this.down.SetActive(true);
					if (this.down.transform != null)
					{
						this.down.transform.position = vector2.Value;
						return;
					}
				}
				else
				{
					this.down.SetActive(false);
				}
				return;
			}
			this.up.SetActive(false);
			this.down.SetActive(false);
		}
	}

	private void CreateArrowsIfPossible()
	{
		// Only up is checked because both arrows are always created together. They are spawned at
		// the origin, rotated -90° and 90° about X, and parented under this object.
		if (this.up == null && this.inputManager != null && this.inputManager.currentAction != null)
		{
			this.up = this.simpleObjectCreator.Create(this.objectTypeRepo.Get("IndicationArrow"), 0f, 0f, 0f, 0f);
			this.up.name = "up";
			if (this.up.transform != null)
			{
				this.up.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
				this.up.transform.SetParent(base.transform);
			}
			this.down = this.simpleObjectCreator.Create(this.objectTypeRepo.Get("IndicationArrow"), 0f, 0f, 0f, 0f);
			this.down.name = "down";
			if (this.down.transform != null)
			{
				this.down.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
				this.down.transform.SetParent(base.transform);
			}
		}
	}

	[Inject]
	private InputManager inputManager;

	[Inject]
	[NotNull]
	private SimpleObjectCreator simpleObjectCreator;

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	public GameObject up;

	public GameObject down;
}
