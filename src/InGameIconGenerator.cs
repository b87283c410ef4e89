/*
 * Renders 64x64 icons for object type variations that need one, one variation per frame, and
 * caches them on disk. Initialize loads icons shipped beside the model or cached recently enough
 * and queues the rest, hiding InGameIconGeneratorHide objects meanwhile. Update dequeues an item,
 * Execute stages its model and enables the camera, and OnPostRender reads, brightens, assigns and
 * saves the result, then clears currentToDo for the next one. With the queue empty, Finish
 * restores hidden objects, destroys the generator and refreshes the sprite sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "iconGenerator/iconGenerator", null, (byte) 7, false)]
public class InGameIconGenerator : MonoBehaviour
{
	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private VoxelInitializer voxTemplateApplier;

	[Inject]
	[NotNull]
	private PathLibrary pathLibrary;

	[Inject]
	[NotNull]
	private NextFrameManager5 nextFrameManager5;

	[Inject]
	[NotNull]
	private SpriteSheetUpdater spriteSheetUpdater;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[Inject]
	[NotNull]
	private Localization localization;

	[Inject(Optional = true)]
	private DayNight daynight;

	private IconQueueItem currentToDo;

	[NotNull]
	private readonly List<IconQueueItem> templatesToDo = new List<IconQueueItem>();

	[NotNull]
	private readonly List<InGameIconGeneratorHide> toHide = new List<InGameIconGeneratorHide>();

	private bool _finished;

	private float totalCount;

	private const int size = 64;

	private bool initialised;

	private RenderTexture renderTexture;

	/// <summary>
	/// Cached icons last written on or before this cutoff are regenerated rather than loaded.
	/// </summary>
	private DateTime minimumDate = new DateTime(2019, 8, 23);

	private GameObject currentobject;

	private Camera iconCamera;

	private void Start()
	{
		// The camera renders into a 64x64 antialiased texture and stays disabled, so it draws only
		// while Execute has an item staged.
		this.renderTexture = new RenderTexture(64, 64, 24, RenderTextureFormat.ARGB32);
		this.renderTexture.antiAliasing = 4;
		this.renderTexture.autoGenerateMips = true;
		this.renderTexture.useMipMap = true;
		this.renderTexture.filterMode = FilterMode.Bilinear;
		this.iconCamera = base.gameObject.GetComponentNotNull<Camera>();
		this.iconCamera.aspect = 1f;
		this.iconCamera.targetTexture = this.renderTexture;
		this.iconCamera.enabled = false;
		// Day/night cycling is frozen at a fixed time so every icon is lit the same way.
		if (this.daynight != null)
		{
			this.daynight.adjustday = false;
			this.daynight.time = 0.3f;
		}
	}

	private void Update()
	{
		if (this.templatesToDo.Any() && this.currentToDo == null)
		{
			// Progress is the share already taken from the queue, e.g. 100 queued with 25 left
			// reports 75.
			int progress = Mathf.RoundToInt(100f * (this.totalCount - (float)this.templatesToDo.Count) / this.totalCount);
			this.signalBus.Fire(new Signal.LoadingPhaseChanged(this.localization.Get("LoadingPhase.IconGeneration", progress.ToString())), null);
			this.currentToDo = this.templatesToDo[0];
			this.templatesToDo.RemoveAt(0);
			this.Execute();
		}
		else if (this.currentToDo == null && this.initialised)
		{
			// Once initialised with nothing pending, Finish is registered on each such frame;
			// repeat calls return early through _finished.
			this.nextFrameManager5.Register(Finish);
		}
	}

	public bool Finished()
	{
		return this._finished;
	}

	private void Finish()
	{
		if (this._finished)
		{
			return;
		}
		foreach (InGameIconGeneratorHide item in this.toHide)
		{
			if (item == null)
			{
				throw new NullReferenceException("inGameIconGeneratorHide");
			}
			item.gameObject.SetActive(true);
		}
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		// Destroy takes effect at the end of the frame, so the sprite sheet update and the flag
		// below still run.
		UnityEngine.Object.Destroy(base.gameObject);
		this.spriteSheetUpdater.Update();
		this._finished = true;
	}

	public void Initialize()
	{
		// Every call clears the queue, but only the first call queues work; later calls leave the
		// generator idle so Update finishes it.
		this.templatesToDo.Clear();
		this.currentToDo = null;
		if (!this.initialised)
		{
			this.QueueItems();
			this.totalCount = this.templatesToDo.Count;
			// Scene objects are hidden only when there is something to render.
			if (this.totalCount > 0f)
			{
				this.toHide.AddRange(UnityEngine.Object.FindObjectsOfType<InGameIconGeneratorHide>().NN("?"));
				foreach (InGameIconGeneratorHide item in this.toHide)
				{
					item.gameObject.SetActive(false);
				}
			}
			Debug.Log($"Generating Icons for {this.templatesToDo.Count} variations.");
			this.initialised = true;
		}
	}

	private void QueueItems()
	{
		foreach (ObjectType item in from ot in this.objectTypeRepo.All
			where ot.NeedsIcon
			select ot)
		{
			// Only the first prefab variation gets an icon unless the model asks for all, which is
			// capped at 99.
			int variationCount = ((!item.modelInfo.IconsForAllVariations) ? 1 : 99);
			VoxTemplate[][] variations = item.modelInfo.Prefabs.Take(variationCount).ToArray();
			foreach (VoxTemplate[] variation in variations)
			{
				string basefilename = item.basefilename + ".png";
				// The cache name is keyed by the variation's index in Prefabs, and the variation's
				// last template receives the icon.
				string cachedIconName = this.pathLibrary.GetCachedIconName(item, item.modelInfo.Prefabs.IndexOf(variation));
				if (!(variation == null))
				{
					// A shipped icon beside the model wins, then a cache newer than minimumDate;
					// otherwise the variation is queued for rendering.
					if (File.Exists(basefilename))
					{
						LoadFromFile(item, variation.Last().NN("?"), basefilename);
					}
					else if (File.Exists(cachedIconName) && File.GetLastWriteTime(cachedIconName) > this.minimumDate)
					{
						LoadFromFile(item, variation.Last().NN("?"), cachedIconName);
					}
					else
					{
						this.templatesToDo.Add(new IconQueueItem(item, variation.Last().NN("?"), cachedIconName));
					}
					continue;
				}
				throw new NullReferenceException("variation");
			}
		}
	}

	private void Execute()
	{
		if (this.currentobject != null)
		{
			UnityEngine.Object.Destroy(this.currentobject);
		}
		if (this.currentToDo == null)
		{
			return;
		}
		this.currentobject = this.voxTemplateApplier.Instantiate(this.currentToDo.template);
		if (this.currentobject == null)
		{
			throw new NullReferenceException("currentobject");
		}
		Transform transform = this.currentobject.transform;
		if (transform == null)
		{
			throw new ArgumentNullException("currentobjectTransform");
		}
		// The model is turned 90 degrees and placed at (-100, y, -100), lowered in proportion to
		// its height and further for tile types.
		transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
		Bounds bounds = this.currentobject.GetComponentNotNull<MeshRenderer>().bounds;
		float offsetY = -0.2f - 0.6f * bounds.extents.y;
		if (this.currentToDo.type.tileInfo != null)
		{
			offsetY -= 1.25f + this.currentToDo.type.tileInfo.ChildHeight;
		}
		transform.localPosition = new Vector3(-100f, offsetY, -100f);
		// The largest extent, with y weighted by 0.65 and a floor of 0.3, sets the scale: an
		// extent of 1 gives 1.1, an extent of 2 gives about 0.57.
		float maxExtent = Mathf.Max(bounds.extents.x, bounds.extents.y * 0.65f, bounds.extents.z, 0.3f);
		float scale = 1.1f / Mathf.Pow(maxExtent, 0.95f);
		transform.localScale = Vector3.one * scale;
		if (this.iconCamera == null)
		{
			throw new NullReferenceException("iconCamera");
		}
		this.iconCamera.enabled = true;
	}

	private void OnPostRender()
	{
		// Runs after the camera renders; with no current item it does nothing, so renders without
		// a staged item are ignored.
		if (this.currentToDo != null)
		{
			RenderTexture.active = renderTexture;
			Texture2D texture = new Texture2D(64, 64, TextureFormat.ARGB32, true)
			{
				wrapMode = TextureWrapMode.Clamp,
				filterMode = FilterMode.Bilinear,
				name = "gen " + this.currentToDo.type.name
			};
			texture.ReadPixels(new Rect(0f, 0f, 64f, 64f), 0, 0);
			texture.Apply();
			Color32[] pixels = texture.GetPixels32();
			if (pixels == null)
			{
				throw new NullReferenceException("p");
			}
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = Convert(pixels[i]);
			}
			texture.SetPixels32(pixels);
			texture.Apply();
			Assign(this.currentToDo.type, this.currentToDo.template, texture);
			TextureImporterExporter.Save(this.currentToDo.cachefilename, texture);
			if (this.iconCamera == null)
			{
				throw new NullReferenceException("iconCamera");
			}
			this.iconCamera.enabled = false;
			this.currentToDo = null;
		}
	}

	private static Color32 Convert(Color32 c)
	{
		// Raises contrast per channel as 1.25*v - 30, clamped, so 24 becomes 0, 128 becomes 130
		// and 228 becomes 255; alpha is unchanged.
		c.r = (byte)Mathf.Clamp(-30f + 1.25f * c.r, 0f, 255f);
		c.g = (byte)Mathf.Clamp(-30f + 1.25f * c.g, 0f, 255f);
		c.b = (byte)Mathf.Clamp(-30f + 1.25f * c.b, 0f, 255f);
		return c;
	}

	private static void Assign([NotNull] ObjectType type, [NotNull] VoxTemplate template, [NotNull] Texture2D icon)
	{
		if (icon == null)
		{
			throw new NullReferenceException("icon");
		}
		// The icon goes on both the type's model info and the template, so modelInfo keeps the
		// last variation assigned.
		type.modelInfo.icon = icon;
		template.icon = icon;
	}

	/// <summary>
	/// Loads the cached icon for the first variation only, and does nothing when no cache file
	/// exists.
	/// </summary>
	public void LoadFromFile([NotNull] ObjectType type)
	{
		VoxTemplate[] array = type.modelInfo.Prefabs.First();
		if (array == null)
		{
			throw new NullReferenceException("template");
		}
		string cachedIconName = this.pathLibrary.GetCachedIconName(type, type.modelInfo.Prefabs.IndexOf(array));
		if (File.Exists(cachedIconName))
		{
			LoadFromFile(type, array[0].NN("template"), cachedIconName);
		}
	}

	private static void LoadFromFile([NotNull] ObjectType type, [NotNull] VoxTemplate template, [NotNull] string filename)
	{
		Texture2D texture = TextureImporterExporter.Load(filename);
		texture.name = type.name;
		Assign(type, template, texture);
	}

	private class IconQueueItem
	{
		[NotNull]
		public readonly VoxTemplate template;

		[NotNull]
		public readonly ObjectType type;

		[NotNull]
		public readonly string cachefilename;

		public IconQueueItem([NotNull] ObjectType type, [NotNull] VoxTemplate template, [NotNull] string cachefilename)
		{
			this.template = template;
			this.cachefilename = cachefilename;
			this.type = type;
		}
	}
}
