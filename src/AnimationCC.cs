/*
 * Drives a voxel model's animation frames on a timed tick and poses any equipped tools to match.
 * Update fires at most one tick per frame once Time.time passes nextTime, raising the optional
 * ClockSignal and then running Cycle. Cycle steps through the StepAnimation chosen by
 * SetAnimation, and SetFrame pushes each new frame to the VoxelModel, reposes tools and raises
 * OnFrame. SetFrameManual and StopAnimation clear the step animation, so ticks leave the frame
 * alone until SetAnimation runs again.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class AnimationCC : WorldObjectController<ModelInfo>
{
	/// <summary>
	/// Created on first request; Update raises it only once it exists, so its counter starts at 0
	/// on the first tick after creation.
	/// </summary>
	public ClockSignal RequestClockSignal()
	{
		if (clockSignal == null)
		{
			clockSignal = new ClockSignal();
		}

		return clockSignal;
	}

	public int currentFrame;

	[NotNull]
	public readonly AnimationStep OnFrame = new AnimationStep();
	public float speedFactor = 1;
	[NonSerialized, CanBeNull] private StepAnimation stepAnimation;
	private float interval = 1;
	private bool animationSet;

	[CanBeNull]
	private ActorWorkSystem aws;
	[CanBeNull] private ClockSignal clockSignal;
	public int FrameCount => type.GetPrefabs(0).Length;

	private bool injected;

	public bool inited;
	public bool built;

	VoxTemplate[] prefabs;

	float nextTime;
	private int cyclenum;
	private long _i;
	[Inject, NotNull] private AnimationCollection animationCollection;
	[Inject, NotNull] private ObjectDestroyer objectDestroyer;
	[Inject, NotNull] private VoxelModel voxelModel;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		animationCollection = injectionFastPath.animationCollection;
		objectDestroyer = injectionFastPath.objectDestroyer;
		voxelModel = injectionFastPath.VoxelModel(this);
	}

	public override void Init(ModelInfo _type, ObjectType _objectType)
	{
		base.Init(_type, _objectType);

		if (gameObject == null || gameObject.Equals(null))
		{
			throw new NullReferenceException(nameof(gameObject));
		}

		// Prefabs in the object's meta take precedence over the type's set 0; a missing set is
		// only logged, and SetFrame then skips model updates.
		if (gameObject.HasMeta())
		{
			prefabs = gameObject.Meta().Prefabs;
		}
		else
		{
			prefabs = _type.GetPrefabs(0);
		}

		if (prefabs == null)
		{
			Debug.LogException(new Exception("no prefabs for " + _type.name), gameObject);
		}

		if (this == null || gameObject == null)
		{
			return;
		}

		if (injected)
		{
			return;
		}

		injected = true;

		SetAnimationSpeedFactor(1);
	}

	void Start()
	{
		ActorCC actor = gameObject.GetComponent<ActorCC>();
		if (actor != null)
		{
			aws = actor.workSystem;
		}
	}

	void OnEnable()
	{
		nextTime = Time.time;
	}

	void Update()
	{
		if (Time.time > nextTime)
		{
			nextTime += interval;
			if (clockSignal != null)
			{
				clockSignal.Invoke(cyclenum++);
			}

			Cycle(_i++);
		}
	}

	/// <summary>
	/// Animations can be slowed down or sped up by buildings. For example sawmills increase saw speed.
	/// </summary>
	public void SetAnimationSpeedFactor(float factor)
	{
		if (type.AnimationSpeed < 0.01f)
		{
			throw new ArgumentException($"type.AnimationSpeed {type.AnimationSpeed}");
		}

		if (speedFactor < 0.01f)
		{
			throw new ArgumentException($"speedFactor {speedFactor}");
		}

		if (factor < 0.01f)
		{
			throw new ArgumentException($"Invalid factor {factor}");
		}

		// Example: AnimationSpeed 2, speedFactor 1 and factor 1 give 1/2/1/4/1 = 0.125 seconds per
		// tick; the checks above keep every divisor at least 0.01, and the random offset staggers
		// objects of one type.
		interval = 1 / type.AnimationSpeed / speedFactor / 4 / factor;
		nextTime = Time.time;
		if (type.AnimationRandomOffset > 0)
		{
			nextTime += UnityEngine.Random.value * type.AnimationRandomOffset;
		}
	}

	int oldTargetStep;

	void Cycle(long i)
	{
		if (!animationSet)
		{
			return;
		}

		try
		{
			if (!transform.IsVisible())
			{
				return;
			}

			// While a ConstructionJobCC is attached, ticks are spent waiting; the first tick that
			// finds none marks the object built but still returns.
			if (!built)
			{
				if (!gameObject.HasComponent<ConstructionJobCC>())
				{
					built = true;
				}

				return;
			}

			// Wraps at the step count but never below 4: 6 steps run 0 to 5, while 2 steps run 0
			// to 3.
			int targetStep = (oldTargetStep + 1) % Mathf.Max(4, stepAnimation.steps.Count);
			oldTargetStep = targetStep;

			if (type.DestroyAfterAnimationCycle && targetStep == 0 && inited)
			{
				objectDestroyer.Destroy(gameObject, true);
				return;
			}

			if (!inited)
			{
				// A syncToBeat animation starts only on a tick number that is a multiple of its
				// step count, e.g. tick 12 for 4 steps, and then shows step 0.
				if (stepAnimation.syncToBeat && i % stepAnimation.steps.Count != 0)
				{
					return;
				}

				inited = true;
				targetStep = 0;
			}

			SetFrame(stepAnimation.GetFrame(targetStep) % FrameCount);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void ProcessToolEquipped()
	{
		if (stepAnimation != null)
		{
			int newframe = stepAnimation.GetFrame(currentFrame) % FrameCount;
			AnimateTool(newframe);
		}
	}

	public void SetAnimation([NotNull] string s)
	{
		if (s == null)
		{
			throw new ArgumentNullException(nameof(s));
		}

		stepAnimation = animationCollection.Get(s);

		if (stepAnimation == null)
		{
			throw new NullReferenceException(nameof(stepAnimation));
		}

		animationSet = true;
		inited = false;
	}

	public void StopAnimation()
	{
		stepAnimation = null;
		animationSet = false;
	}

	public void SetToNextFrame()
	{
		SetFrameManual((currentFrame + 1) % type.AnimationFrames);
	}

	public void SetProgress(float v)
	{
		if (this != null && gameObject != null)
		{
			// With 8 frames, 0.5 gives frame 4 and 1.0 gives 8, clamped to 7; currentFrame, tools
			// and OnFrame are left untouched.
			int frame = Mathf.Min(type.AnimationFrames - 1, Mathf.FloorToInt(v * type.AnimationFrames));
			voxelModel.SetAnimationFrame(frame, type, prefabs);
		}
	}

	public void SetFrameManual(int frame)
	{
		// Dropping the step animation keeps Cycle from overwriting this frame on the next tick.
		stepAnimation = null;
		animationSet = false;
		SetFrame(frame);
	}

	private void SetFrame(int frame)
	{
		// Only a changed frame has any effect, so OnFrame never fires twice in a row for the same
		// frame; currentFrame updates even without a matching prefab.
		if (frame != currentFrame)
		{
			currentFrame = frame;

			// This guard skips frames that have no matching prefab.
			if (prefabs != null && prefabs.Length > frame)
			{
				voxelModel.SetAnimationFrame(frame, type, prefabs);
			}

			AnimateTool(frame);
			OnFrame.Invoke(frame);
		}
	}

	void AnimateTool(int aframe)
	{
		if (this == null)
		{
			return;
		}

		if (aws == null)
		{
			return;
		}

		foreach (ToolCC tool in aws.skillEvaluator.equippedTools)
		{
			if (tool == null)
			{
				continue;
			}

			var toolgo = tool.gameObject;
			if (toolgo == null)
			{
				continue;
			}

			Transform toolgoTransform = toolgo.transform;
			if (toolgoTransform == null)
			{
				throw new ArgumentNullException(nameof(toolgoTransform));
			}

			string task = "?";
			if (aws.currentTask != null)
			{
				task = aws.currentTask.taskGroup.name;
			}

			// Frames 6 and 7 always hide the tool; from frame 4 up, a tool whose TaskType contains
			// the current task group name (or "?" without a task) gets a fixed pose on 4 or 5 and
			// is hidden on later frames.
			if (aframe == 6 || aframe == 7)
			{
				toolgo.SetActive(false);
			}
			else if (aframe >= 4 && tool.type.TaskType.Contains(task))
			{
				if (aframe == 4)
				{
					toolgo.SetActive(true);
					toolgoTransform.localRotation = Quaternion.Euler(-90, 0, 90);
					toolgoTransform.localPosition = new Vector3(0.25f, 11f / 12f, 0f);
				}
				else if (aframe == 5)
				{
					toolgo.SetActive(true);
					toolgoTransform.localRotation = Quaternion.Euler(0, 0, 90);
					toolgoTransform.localPosition = new Vector3(0.25f, 5f / 12f, 5f / 12f);
				}
				else
				{
					toolgo.SetActive(false);
				}
			}
			else
			{
				// Every other case fans tools out by list index: three tools get x rotations -135,
				// -90 and -45, each sits 1/24 further back, and the height alternates between 6/12
				// on even frames and 5/12 on odd ones.
				int toolcount = aws.skillEvaluator.equippedTools.Count;
				int j = 0;
				float zrot = -45 - 90;
				if (toolcount > 1)
				{
					j = aws.skillEvaluator.equippedTools.IndexOf(tool);
					zrot += j / ((float) toolcount - 1) * 90;
				}

				toolgo.SetActive(true);
				toolgoTransform.localRotation = Quaternion.Euler(zrot, -90, 90);
				toolgoTransform.localPosition = new Vector3(0,
					(6 - aframe % 2) / 12f,
					-0.17666668f -
					j / 24f);
			}
		}
	}

	public class AnimationStep : UnityEvent<int>
	{
	}
}
