/*
 * Switches a chess board between default, holographic and medieval skins; Magic shares the default
 * object. Each skin has its own board object, underbox and image and table positions. Instance
 * finds the board lazily and makes sure Initialize has run. Initialize activates only the default
 * object, records the underboxes' resting poses, applies the default skin, collects renderers for
 * SetMeshVisibility and subscribes to BoardRevealer.BeforeFullReveal. While a skin change is
 * unfinished, choosing medieval or holographic parks its underbox at a reveal pose and arms a
 * one-shot SkinChanged handler, which slides it back over one second unless the change is
 * immediate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkinnableBoard : SkinnableGameObjects
{
	[SerializeField]
	protected GameObject defaultObject = null;
	[SerializeField]
	protected GameObject holographicObject = null;
	[SerializeField]
	protected GameObject medievalObject = null;

	[Header("Underbox image")]
	[SerializeField]
	protected Transform imageTransform = null;
	[SerializeField]
	protected Vector3 defaultPosition = default;
	[SerializeField]
	protected Vector3 holographicPosition = default;

	[Header("Table")]
	[SerializeField]
	protected Transform tableTransform = null;
	[SerializeField]
	protected Vector3 defaultTablePosition = default;
	[SerializeField]
	protected Vector3 medievalTablePosition = default;
	[SerializeField]
	protected Vector3 bookcoverTablePosition = default;

	[Header("Underboxes")]
	[SerializeField]
	protected GameObject classicUnderbox = null;
	[SerializeField]
	protected GameObject holographicUnderbox = null;
	[SerializeField]
	protected GameObject medievalUnderbox = null;

	[SerializeField]
	protected Vector3 revealMedievalUnderboxPosition = default;
	[SerializeField]
	protected Vector3 revealMedievalUnderboxScale = default;
	[SerializeField]
	protected Vector3 revealHolographicUnderboxPosition = default;

	/// <summary>
	/// Per board, so a reloaded board runs Initialize again.
	/// </summary>
	protected bool initialized = false;
	protected Vector3 defaultMedievalUnderboxPosition = default;
	protected Vector3 defaultMedievalUnderboxScale = default;
	protected Vector3 defaultHolographicUnderboxPosition = default;

	private static SkinnableBoard instance = null;

	// Each skin's board, looked up once
	private readonly Dictionary<Skin, BoardCubes> boards = new Dictionary<Skin, BoardCubes>();

	// Renderers of this object and its children, except those tagged IgnoreBoardMesh
	private readonly List<Renderer> skinRenderers = new List<Renderer>();

    /// <summary>
    /// Requires a SkinnableBoard in the scene; FindObjectOfType only runs while the cached instance
    /// is null.
    /// </summary>
    public static SkinnableBoard Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<SkinnableBoard>();
            }

            // Initializing here lets callers use Instance before the board's own Awake, which then
            // sees initialized and skips Initialize.
            if (!instance.initialized)
            {
                instance.Initialize();
            }

            return instance;
        }
    }

	private void Initialize()
	{
		initialized = true;
		// When Awake triggers initialization first, this sets the static cache so later Instance
		// calls skip the scene search.
		instance = this;

		defaultObject.SetActive(true);
		holographicObject.SetActive(false);
		medievalObject.SetActive(false);

		// These resting poses are captured before any skin change can move the underboxes to
		// reveal poses, and MoveUnderbox later returns to them.
		this.defaultMedievalUnderboxPosition = this.medievalUnderbox.transform.localPosition;
		this.defaultMedievalUnderboxScale = this.medievalUnderbox.transform.localScale;
		this.defaultHolographicUnderboxPosition = this.holographicUnderbox.transform.localPosition;

		SetDefaultSkin();

		// Find game object renderers
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

		// GetComponentsInChildren(true) includes inactive children, so the holographic and
		// medieval renderers just deactivated are collected too.
		foreach (Renderer renderer in renderers)
		{
			if (!renderer.gameObject.CompareTag("IgnoreBoardMesh"))
			{
				this.skinRenderers.Add(renderer);
			}
		}

		// Subscribed once per Initialize and removed in OnDestroy.
		BoardRevealer.BeforeFullReveal += this.MoveUnderboxBeforeReveal;
	}

	private void OnDestroy()
	{
		// Removing SkinChanged here also covers a handler armed by TurnOnUnderbox that never
		// fired.
		BoardRevealer.BeforeFullReveal -= this.MoveUnderboxBeforeReveal;
		SkinsController.SkinChanged -= this.MoveUnderboxOnSkinChanged;
	}

	protected override void Awake()
	{
		base.Awake();
		if (!initialized)
		{
			Initialize();
		}
	}

	public BoardCubes GetCurrentBoard()
	{
		return GetBoard(CurrentSkin);
	}

	/// <summary>
	/// Looks up each skin's BoardCubes once and caches it. None is cached under Default; Magic and
	/// unlisted skins are cached under their own key but resolve to the default object.
	/// </summary>
	public BoardCubes GetBoard(Skin skin)
	{
		if (skin == Skin.None)
		{
			if (!this.boards.ContainsKey(Skin.Default))
			{
				this.boards.Add(Skin.Default, defaultObject.GetComponent<BoardCubes>());
			}

			return this.boards[Skin.Default];
		}
		else
		{
			if (!this.boards.ContainsKey(skin))
			{
				this.boards.Add(skin, GetBoardGameObjectBySkin(skin).GetComponent<BoardCubes>());
			}

			return this.boards[skin];
		}
	}

	/// <summary>
	/// Unlisted skins log a warning and fall back to the default object rather than returning null.
	/// </summary>
	private GameObject GetBoardGameObjectBySkin(Skin skin)
	{
		if (skin == Skin.Default || skin == Skin.Magic)
		{
			return defaultObject;
		}
		else if (skin == Skin.Holographic)
		{
			return holographicObject;
		}
		else if (skin == Skin.Medieval)
		{
			return medievalObject;
		}

		Debug.LogWarning("GetBoardGameObjectBySkin(" + skin + ") asked for non-existent skin");
		return defaultObject;
	}

	/// <summary>
	/// Only renderers not tagged IgnoreBoardMesh are toggled, and they stay hidden whenever the
	/// tracking handler reports the board not visible.
	/// </summary>
	public override void SetMeshVisibility(bool value)
	{
		// If the board is not visible, do not display it
		bool visible = value && ChessboardTrackingHandler.Instance.IsVisible;

		foreach (Renderer skinRenderer in this.skinRenderers)
		{
			skinRenderer.enabled = visible;
		}
	}

	protected override void SetDefaultSkin()
	{
		this.CurrentSkinGameObject = defaultObject;

		this.TurnOnUnderbox(Skin.Default);

		imageTransform.localPosition = defaultPosition;
		// When the tracking handler is a BookTrackingHandler, the table uses the bookcover
		// position regardless of skin.
		tableTransform.localPosition =
			ChessboardTrackingHandler.Instance is BookTrackingHandler ? bookcoverTablePosition : defaultTablePosition;
	}

	/// <summary>
	/// Flat matches none of the three underbox checks, so all underboxes are turned off; the
	/// current object and positions are left unchanged.
	/// </summary>
	protected override void SetFlatSkin()
	{
		this.TurnOnUnderbox(Skin.Flat);
	}

	protected override void SetHolographicSkin()
	{
		this.CurrentSkinGameObject = holographicObject;

		this.TurnOnUnderbox(Skin.Holographic);

		imageTransform.localPosition = holographicPosition;
		tableTransform.localPosition =
			ChessboardTrackingHandler.Instance is BookTrackingHandler ? bookcoverTablePosition : defaultTablePosition;
	}

	protected override void SetMedievalSkin()
	{
		this.CurrentSkinGameObject = medievalObject;

		this.TurnOnUnderbox(Skin.Medieval);

		imageTransform.localPosition = defaultPosition;
		tableTransform.localPosition =
			ChessboardTrackingHandler.Instance is BookTrackingHandler ? bookcoverTablePosition : medievalTablePosition;
	}

	/// <summary>
	/// At most one underbox ends up active: classic for Default or Magic, medieval for Medieval,
	/// holographic for Holographic, and none for any other skin.
	/// </summary>
	private void TurnOnUnderbox(Skin skin)
	{
		this.classicUnderbox.SetActive(skin == Skin.Default || skin == Skin.Magic);
		this.medievalUnderbox.SetActive(skin == Skin.Medieval);
		this.holographicUnderbox.SetActive(skin == Skin.Holographic);

		// Once the skin change has ended, only the active state changes and no underbox is moved
		// or armed.
		if (Singleton<SkinsController>.Instance.IsSkinChangeEnded)
		{
            return;
        }

        // The underbox is parked at its reveal pose and the handler is armed, once however often
        // this runs before the change ends, to slide it back to its default after the change.
        if (skin == Skin.Medieval)
        {
            this.medievalUnderbox.transform.localPosition = this.revealMedievalUnderboxPosition;
            this.medievalUnderbox.transform.localScale = this.revealMedievalUnderboxScale;

            // Removing before adding keeps exactly one subscription even when this runs several
            // times during one change.
            SkinsController.SkinChanged -= this.MoveUnderboxOnSkinChanged;
            SkinsController.SkinChanged += this.MoveUnderboxOnSkinChanged;
        }
        else if (skin == Skin.Holographic)
        {
            this.holographicUnderbox.transform.localPosition = this.revealHolographicUnderboxPosition;

            SkinsController.SkinChanged -= this.MoveUnderboxOnSkinChanged;
            SkinsController.SkinChanged += this.MoveUnderboxOnSkinChanged;
        }
	}

	private void MoveUnderboxBeforeReveal()
	{
		if (Singleton<SkinsController>.Instance.IsSkinChangeEnded)
        {
            return;
        }

		// The reverse slide only runs during an unfinished skin change.
		this.StartCoroutine(MoveUnderbox(true));
	}

	private void MoveUnderboxOnSkinChanged(bool immediately)
	{
		// Unsubscribing first makes the handler fire once per arming; with an immediate change the
		// underbox keeps its parked pose.
		SkinsController.SkinChanged -= this.MoveUnderboxOnSkinChanged;

		if (immediately)
		{
		    return;
		}

		this.StartCoroutine(MoveUnderbox(false));
	}

	/// <summary>
	/// Animates both underboxes together. With up false they go from their current poses to the
	/// recorded defaults over 1 second; with up true the ends are swapped, so they go from the
	/// defaults to the current poses over 0.25 seconds.
	/// </summary>
	private IEnumerator MoveUnderbox(bool up)
	{
		float time = 0f;
		float totalTime = up ? 0.25f : 1f;
		Vector3 medievalPosStart = this.medievalUnderbox.transform.localPosition;
		Vector3 medievalPosEnd = this.defaultMedievalUnderboxPosition;
		Vector3 holoPosStart = this.holographicUnderbox.transform.localPosition;
		Vector3 holoPosEnd = this.defaultHolographicUnderboxPosition;
		Vector3 scaleStart = this.medievalUnderbox.transform.localScale;
		Vector3 scaleEnd = this.defaultMedievalUnderboxScale;

		if (up)
		{
			Vector3 temp = medievalPosStart;
			medievalPosStart = medievalPosEnd;
			medievalPosEnd = temp;

			temp = holoPosStart;
			holoPosStart = holoPosEnd;
			holoPosEnd = temp;

			temp = scaleStart;
			scaleStart = scaleEnd;
			scaleEnd = temp;
		}

		while (time < totalTime)
		{
			// For example, with totalTime 1 and 0.5 seconds elapsed, t is 0.5 and each pose is
			// halfway. The last frame's t is below 1, so the lines after the loop snap the poses
			// exactly to their ends.
			float t = time / totalTime;
			this.medievalUnderbox.transform.localPosition = Vector3.Lerp(medievalPosStart, medievalPosEnd, t);
			this.holographicUnderbox.transform.localPosition = Vector3.Lerp(holoPosStart, holoPosEnd, t);
			this.medievalUnderbox.transform.localScale = Vector3.Lerp(scaleStart, scaleEnd, t);

			time += Time.deltaTime;

			yield return null;
		}

		this.medievalUnderbox.transform.localPosition = medievalPosEnd;
		this.holographicUnderbox.transform.localPosition = holoPosEnd;
		this.medievalUnderbox.transform.localScale = scaleEnd;
	}
}
