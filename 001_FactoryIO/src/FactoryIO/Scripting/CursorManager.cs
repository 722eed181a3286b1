/*
 * Chooses the mouse cursor image each frame from what lies under the pointer. Update casts one ray
 * from the main camera against the selectable and pickable Bullet filters and against Unity
 * physics, publishes hit distances and hover flags as static properties, then sets a cursor unless
 * a caller holds it. Callers claim the cursor with SetCursor(..., true) and return it with
 * ReleaseCursor, while LockCursor pins an image until UnlockCursor. Switching to run mode drops
 * any claim.
 */
using static BulletLite;
using UnityEngine;

namespace FactoryIO.Scripting
{
	public class CursorManager : MonoBehaviour
	{
		public enum Cursors
		{
			Default,
			Hover,
			HoverInteractable,
			Click,
			Drag,
			HorizontalDrag,
			VerticalDrag,
			Locked,
			Waiting,
			Text,
			Follow,
		}
		#region properties

		public Texture2D defaultTexture;
		public Vector2 defaultPivotOffset;

		public Texture2D hoverTexture;
		public Vector2 hoverPivotOffset;

		public Texture2D hoverInteractableTexture;
		public Vector2 hoverInteractablePivotOffset;

		public Texture2D clickTexture;
		public Vector2 clickPivotOffset;

		public Texture2D dragTexture;
		public Vector2 dragPivotOffset;

		public Texture2D horizontalDragTexture;
		public Vector2 horizontalDragPivotOffset;

		public Texture2D verticalDragTexture;
		public Vector2 verticalDragPivotOffset;

		public Texture2D lockedTexture;
		public Vector2 lockedPivotOffset;

		public Texture2D waitingTexture;
		public Vector2 waitingPivotOffset;

		public Texture2D textTexture;
		public Vector2 textPivotOffset;

		public Texture2D followTexture;
		public Vector2 followPivotOffset;

		/// <summary>
		/// True while a caller has claimed the cursor through SetCursor with inUse set, during
		/// which Update leaves the image alone.
		/// </summary>
		public bool CursorInUse => _cursorInUse;
		public static bool IsHoveringUI { get; private set; }
		public static bool IsHoveringSelectable { get; private set; }
		public static bool IsHoveringPickable { get; private set; }
		public static bool IsHoveringTags { get; private set; }
		/// <summary>
		/// Each distance is 0 when its ray missed, so 0 means no hit rather than a touching
		/// surface.
		/// </summary>
		public static float TagsDistance { get; private set; }
		public static float SelectableDistance { get; private set; }
		public static float PickableDistance { get; private set; }

		#endregion

		#region private

		private ContextMediator _contextMediator;
		private bool _cursorInUse;
		private bool _lockCursor;
		private Camera _raycastCamera;
		#endregion

		#region event methods

		void Start()
		{
			_contextMediator = GetComponent<ContextMediator>();
			_contextMediator.SwitchedToRun += OnSwitchedToRun;
			_raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();

			SetCursor(Cursors.Default, false);
		}

		void OnDestroy()
		{
			if (_contextMediator != null)
				_contextMediator.SwitchedToRun -= OnSwitchedToRun;
		}

		void Update()
		{
			var ray = _raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

			// Both Bullet rays stop at 100 units, while the tags raycast below has no length
			// limit.
			var selectableHit = BulletLite.RayCastLazy(ray, out BtClosestRayCallbackLazy closestSelectable, 100f, BtCollisionFilterMasks.Selectable, BtCollisionFilterGroups.RayCast);
			var pickableHit = BulletLite.RayCastLazy(ray, out BtClosestRayCallbackLazy closestPickable, 100f, BtCollisionFilterMasks.Pickable, BtCollisionFilterGroups.RayCast);
			var tagsHit = Physics.Raycast(ray, out RaycastHit hit);

			// Computed even on a miss, but only used where the matching hit flag is true.
			float selectableDistance = (ray.origin - closestSelectable.hitPoint).magnitude;
			float pickableDistance = (ray.origin - closestPickable.hitPoint).magnitude;

			SelectableDistance = selectableHit ? selectableDistance : 0f;
			PickableDistance = pickableHit ? pickableDistance : 0f;
			TagsDistance = tagsHit ? hit.distance : 0f;

			// UI hover overrides every scene flag below.
			IsHoveringUI = UICamera.hoveredObject != null || Console.IsMouseHover;
			// Tags win when nothing selectable is hit or when they are nearer than the selectable hit point.
			IsHoveringTags = !IsHoveringUI && tagsHit && (!selectableHit || TagsDistance < selectableDistance);
			// Selectable and pickable are not exclusive; both can be true on the same frame.
			IsHoveringSelectable = !IsHoveringUI && !IsHoveringTags && selectableHit;
			IsHoveringPickable = !IsHoveringUI && !IsHoveringTags && pickableHit;

			// The hover flags above are still refreshed while the cursor is claimed or locked.
			if (_cursorInUse || _lockCursor)
				return;


			if (IsHoveringUI)
			{
				SetCursor(Cursors.Default, false);
				return;
			}
			else if (_contextMediator.Current == Contexts.Edit && IsHoveringSelectable)
			{
				// In edit mode an unlocked selectable object falls through to the default cursor,
				// and the pickable branch is not tried.
				var vo = closestSelectable.BtRigidBody.ParentVoxelObject;
				if (vo != null && vo.IsLocked)
				{
					SetCursor(Cursors.Locked, false);
					return;
				}
			}
			else if(IsHoveringPickable)
			{
				// A body marked both draggable and interactable shows the plain hover cursor.
				if(closestPickable.BtRigidBody.setAsDraggable)
				{
					SetCursor(Cursors.Hover, false);
					return;
				}
				else if(closestPickable.BtRigidBody.setAsInteractable)
				{
					SetCursor(Cursors.HoverInteractable, false);
					return;
				}
			}
			SetCursor(Cursors.Default, false);
		}

		#endregion

		#region event handlers

		/// <summary>
		/// Drops any claim so Update resumes choosing cursors; has no effect while locked.
		/// </summary>
		void OnSwitchedToRun(ContextMediator sender)
		{
			ReleaseCursor();
		}

		#endregion

		#region public methods

		public void SetCursor(Cursors cursor, bool inUse)
		{
			// While locked every call is ignored, so only LockCursor can change the image.
			if (_lockCursor)
				return;

			// Starting from the default pair means an enum value with no case still gets a valid
			// cursor.
			var texture = defaultTexture;
			var offset = defaultPivotOffset;

			switch (cursor)
			{
				case Cursors.Default:
					texture = defaultTexture;
					offset = defaultPivotOffset;
					break;
				case Cursors.Hover:
					texture = hoverTexture;
					offset = hoverPivotOffset;
					break;
				case Cursors.HoverInteractable:
					texture = hoverInteractableTexture;
					offset = hoverInteractablePivotOffset;
					break;
				case Cursors.Click:
					texture = clickTexture;
					offset = clickPivotOffset;
					break;
				case Cursors.Drag:
					texture = dragTexture;
					offset = dragPivotOffset;
					break;
				case Cursors.HorizontalDrag:
					texture = horizontalDragTexture;
					offset = horizontalDragPivotOffset;
					break;
				case Cursors.VerticalDrag:
					texture = verticalDragTexture;
					offset = verticalDragPivotOffset;
					break;
				case Cursors.Locked:
					texture = lockedTexture;
					offset = lockedPivotOffset;
					break;
				case Cursors.Waiting:
					texture = waitingTexture;
					offset = waitingPivotOffset;
					break;
				case Cursors.Text:
					texture = textTexture;
					offset = textPivotOffset;
					break;
				case Cursors.Follow:
					texture = followTexture;
					offset = followPivotOffset;
					break;
			}

			// The pivot offset is a fraction of the texture size, so a 32x32 texture with offset
			// (0.5, 0.5) gets its hotspot at (16, 16). The chosen texture must be assigned, since
			// its width and height are read.
			UnityEngine.Cursor.SetCursor(texture, Vector2.Scale(new Vector2(texture.width, texture.height), offset), CursorMode.Auto);

			_cursorInUse = inUse;
		}

		public void ReleaseCursor()
		{
			if (_lockCursor)
				return;

			_cursorInUse = false;
		}

		public void LockCursor(Cursors cursor)
		{
			// The lock is cleared first so SetCursor is not ignored, which also lets a second
			// LockCursor replace the pinned image.
			_lockCursor = false;
			SetCursor(cursor, true);
			_lockCursor = true;
		}

		public void UnlockCursor()
		{
			// Cleared before ReleaseCursor because that call returns early while locked.
			_lockCursor = false;
			ReleaseCursor();
		}
		#endregion
	}
}
