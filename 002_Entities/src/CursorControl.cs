/*
 * Drives the hardware cursor sprite from whatever lies under the mouse. Each fixed step,
 * FixedUpdate resets the state to Default/Neutral and raycasts the world point at most every 0.15
 * s. The active ability group then gets the first chance to set the state, after which pickable
 * tooltips and selectable hits are checked, and _updateSprite finally picks the texture. SetState
 * is how ability groups and UpdateCursor write the state during that step, so a state lasts only
 * until the next reset.
 */
using System;
using System.Collections.Generic;
using Abilities;
using Configuration.Product;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Elements;
using Fow;
using JetBrains.Annotations;
using Placeables;
using Placeables.Components;
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorControl : MonoBehaviour, ICursorOperator
{
	[SerializeField]
	private List<CursorStateSprite> _cursorStateSprites;
	[SerializeField]
	private List<ActionStateSprite> _actionStateSprites;
	private const float RayCastInterval = .15f;

	[Serializable]
	public struct CursorStateSprite : ISerializationCallbackReceiver
	{
		[SerializeField, HideInInspector, UsedImplicitly]
		private string
			_name;
		[SerializeField, UsedImplicitly]
		public CursorState CursorState;
		[SerializeField, UsedImplicitly]
		public Texture2D Texture2D;

		/// <summary>
		/// Keeps a hidden string in step with the enum so each serialized list entry carries the
		/// state's name.
		/// </summary>
		public void OnBeforeSerialize()
		{
			_name = CursorState.ToString();
		}

		public void OnAfterDeserialize()
		{
		}
	}

	[Serializable]
	public struct ActionStateSprite : ISerializationCallbackReceiver
	{
		[SerializeField, HideInInspector, UsedImplicitly]
		private string
			_name;
		[SerializeField, UsedImplicitly]
		public ActionState ActionState;
		[SerializeField, UsedImplicitly]
		public Texture2D Texture2D;

		public void OnBeforeSerialize()
		{
			_name = ActionState.ToString();
		}

		public void OnAfterDeserialize()
		{
		}
	}

	private readonly Dictionary<CursorState, Texture2D> _cursorSprites = new Dictionary<CursorState, Texture2D>();
	private readonly Dictionary<ActionState, Texture2D> _actionSprites = new Dictionary<ActionState, Texture2D>();
	/// <summary>
	/// Raycast buffer; at most 10 hits are kept per query.
	/// </summary>
	private readonly RaycastHit2D[] _rayCastHits = new RaycastHit2D[10];

	private Camera _mainCamera;
	private float _nextRayCastTimestamp;
	private int _hitCount;
	private ActionState _actionState;
	private CursorState _cursorState;

	private bool _didShowTooltip;

	private static CursorControl _default;
	public static CursorControl Default
	{
		get
		{
			// Resolved lazily by scene search if Awake has not yet run on the instance.
			if (_default == null)
			{
				_default = FindObjectOfType(typeof(CursorControl)) as CursorControl;
			}
			return _default;
		}
	}

	private void OnEnable()
	{
		_cursorSprites.Clear();
		_actionSprites.Clear();

		// Dictionary.Add throws on a duplicate state, and the indexers below throw if a state has
		// no texture, so each state used needs exactly one entry.
		foreach (var cursorStateSprite in _cursorStateSprites)
		{
			_cursorSprites.Add(cursorStateSprite.CursorState, cursorStateSprite.Texture2D);
		}

		foreach (var actionStateSprite in _actionStateSprites)
		{
			_actionSprites.Add(actionStateSprite.ActionState, actionStateSprite.Texture2D);
		}

		Cursor.SetCursor(_cursorSprites[CursorState.Default], new Vector2(0, 0), CursorMode.Auto);
	}

	private void Awake()
	{
		_default = this;
		_mainCamera = MainCamera.Default.Camera;
		_didShowTooltip = false;
	}

	public void SetState(CursorState cursorState, ActionState actionState)
	{
		_cursorState = cursorState;
		_actionState = actionState;
	}

	private void _updateSprite()
	{

		if (UI.UIOverlay.Default.IsUserInterfaceHidden())
		{
			Cursor.SetCursor(_cursorSprites[CursorState.Hidden], Vector2.zero, CursorMode.Auto);
			return;
		}

		// With no active ability group, or one not set up for a targeted action, the plain cursor
		// sprite is used with its hotspot at the corner. Only action targeting switches to the
		// action sprite with a (15, 15) hotspot.
		if (AbilityGroupManager.Default.ActiveAbilityGroup == null)
		{
			Cursor.SetCursor(_cursorSprites[_cursorState], Vector2.zero, CursorMode.Auto);
			return;
		}

		if (AbilityGroupManager.Default.ActiveAbilityGroup.IsDefaultSetup() ||
		    !AbilityGroupManager.Default.ActiveAbilityGroup.IsActionSetup())
		{
			Cursor.SetCursor(_cursorSprites[_cursorState], Vector2.zero, CursorMode.Auto);
		}
		else
		{
			Cursor.SetCursor(_actionSprites[_actionState], new Vector2(15, 15), CursorMode.Auto);
		}
	}

	/// <summary>
	/// Finds the first hit whose collider or a parent carries a Pickable, outlines it and marks the
	/// cursor as Info. The tooltip is shown once on entering a pickable and hidden once when none
	/// is under the cursor, tracked by _didShowTooltip.
	/// </summary>
	public void UpdateCursor(CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount)
	{
		Pickable pickable = null;

		for (var i = 0; i < hitCount; i++)
		{
			pickable = hits[i].collider.GetComponent<Pickable>();
			if (pickable == null) pickable = hits[i].collider.GetComponentInParent<Pickable>();
			if (pickable != null)
			{
				break;
			}
		}

		if (pickable == null && _didShowTooltip)
		{
			UI.UIOverlay.Default.HideDescription();
			_didShowTooltip = false;
		}

		if (pickable != null)
		{
			pickable.ShowOutline();
			cursorControl.SetState(CursorState.Info, ActionState.Neutral);
			if (!_didShowTooltip)
			{
				_didShowTooltip = true;
				UI.UIOverlay.Default.ShowDescription(pickable.Ability.GetLabel(null), pickable.Ability.GetDescription(null));
			}
		}
	}

	private void FixedUpdate()
	{
		if (Cursor.lockState != CursorLockMode.Confined)
		{
			Cursor.lockState = CursorLockMode.Confined;
		}

		// State is rebuilt from scratch every step; anything set before this point is discarded.
		_cursorState = CursorState.Default;
		_actionState = ActionState.Neutral;

		var position = _mainCamera.ScreenToWorldPoint(Input.mousePosition);

		// Over the bottom UI panel or inside fog, the world is not probed and the cursor keeps the
		// default state.
		if (Input.mousePosition.y < UI.UIOverlay.Default.GetBottomPanelHeight() ||
		    FogOfWar.Default.IsInFog(position, 100, 0))
		{
			_updateSprite();
			return;
		}

		if (Time.time >= _nextRayCastTimestamp)
		{
			_nextRayCastTimestamp = Time.time + RayCastInterval;
			_hitCount = Physics2D.RaycastNonAlloc(position, Vector3.forward, _rayCastHits);
		}
		else
		{
			// Between raycasts the cached hits are reused, compacted to drop entries whose
			// collider has been destroyed: [A, gone, B] with count 3 becomes [A, B] with count 2.
			var correctedHitCount = 0;
			for (var i = 0; i < _hitCount; i++)
			{
				_rayCastHits[correctedHitCount] = _rayCastHits[i];
				if (_rayCastHits[correctedHitCount].collider != null)
				{
					correctedHitCount++;
				}
			}
			_hitCount = correctedHitCount;
		}

		if (AbilityGroupManager.Default.ActiveAbilityGroup != null)
		{
			AbilityGroupManager.Default.ActiveAbilityGroup.UpdateCursor(this, position, _rayCastHits, _hitCount);
		}

		// Each fallback runs only while no earlier stage has changed the state from Default.
		if (_cursorState == CursorState.Default)
		{
			UpdateCursor(this, position, _rayCastHits, _hitCount);
		}

		if (_cursorState == CursorState.Default)
		{
			for (var i = 0; i < _hitCount; ++i)
			{
				if (_rayCastHits[i].collider.GetComponent<Select>() != null)
				{
					_cursorState = CursorState.Info;
					break;
				}
			}
		}

		_updateSprite();
	}
}
