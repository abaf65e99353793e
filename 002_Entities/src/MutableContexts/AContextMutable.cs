/*
 * Keeps a tile's sprites as a stack of SpriteRenderers. The root shows the top TileData, children
 * named "Sub0" + index show the lower layers, and an optional last child named "Decoration" shows
 * a decoration sprite. SetData fills the renderers, destroys leftover children, sets or removes
 * the decoration, and then calls UpdateSortingOrder so each child draws just below the root.
 * Children are matched by sibling position and name, so a child with an unexpected name is never
 * reused or destroyed, and a new child is inserted beside it.
 */
using System.Collections.Generic;
using MutableContexts.Tiles;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace MutableContexts {
	public abstract class AContextMutable : Elevated {
		[SerializeField]
		public Maps.Layer Layer;
		[SerializeField]
		public Maps.LayerLevel Level;
		[SerializeField]
		public int SortingOffset;

		protected virtual string SortingLayerName => RenderingLayer.Ground.SortingLayerName();

		protected virtual string DecorationSortingLayerName =>
			RenderingLayer.OnGround.SortingLayerName();

		public virtual void UpdateSortingOrder() {
			CalculateElevation();

			// Elevation comes from CalculateElevation, which must run first; for example,
			// Elevation 2 gives root order 20.
			var order = 10 + Elevation * 5;

			GetComponent<SpriteRenderer>().sortingOrder = order;

			for (int i = 0; i < transform.childCount; i++) {
				var sub = transform.GetChild(i);

				if (!sub.gameObject.activeInHierarchy) {
					continue;
				}

				var renderer = sub.GetComponent<SpriteRenderer>();
				if (renderer != null) {
					// Children draw just below the root: with root order 20, child 0 gets 15 and
					// child 1 gets 16; skipped inactive children still use up their index i.
					renderer.sortingOrder = (order - 5) + i;
				}
			}
		}
		public virtual void SetData(List<TileData> tileDatas, Sprite decoration, bool randomDecorationOffset) {
			if (tileDatas.Count > 0) {
				// The last entry is the top layer and goes on the root renderer; an empty list
				// leaves the root renderer as it was.
				var tileData = tileDatas[tileDatas.Count - 1];
				var sr = GetComponent<SpriteRenderer>();
				sr.sortingLayerName = SortingLayerName;
				sr.sprite = tileData.Sprite;
				sr.material = tileData.Material;
			}

			// This is the highest index to clean up plus one; it is at least 3, so indices 0 to 2
			// are always checked even when fewer layers are given.
			var childCount = Mathf.Max(tileDatas.Count, 3);

			for (var i = 0; i < tileDatas.Count - 1; i++) {
				SetSubchild(i, tileDatas[i]);
			}

			// Goes downward so destroying a child does not shift the indices still to be checked;
			// for example, with 2 tile datas it removes index 2 and then 1, keeping Sub00.
			for (var i = childCount - 1; i >= Mathf.Max(tileDatas.Count - 1, 0); i--) {
				RemoveSubchild(i);
			}

			if (decoration != null) {
				SetDecoration(decoration, randomDecorationOffset);
			} else {
				RemoveDecoration();
			}

			// Runs last so the new or reused children get their orders.
			UpdateSortingOrder();
		}

		private void SetSubchild(int index, TileData tileData) {
			// A child is reused only if it sits at this index and carries the matching name.
			var subchild = transform.childCount > index ? transform.GetChild(index) : null;

			// wrong child
			if (subchild != null && subchild.name != "Sub0" + index) {
				subchild = null;
			}
			
			if (subchild == null) {
				subchild = new GameObject("Sub0" + index).transform;
				subchild.SetParent(transform, false);
				// Inserting at the index pushes any wrongly named child, such as the decoration,
				// further down the list.
				subchild.SetSiblingIndex(index);
				subchild.gameObject.layer = transform.gameObject.layer;
				subchild.gameObject.isStatic = true;
				subchild.gameObject.AddComponent<SpriteRenderer>();
			}

			var sr = subchild.GetComponent<SpriteRenderer>();
			sr.sortingLayerName = SortingLayerName;
			sr.sprite = tileData.Sprite;
			sr.material = tileData.Material;
		}

		private void RemoveSubchild(int index) {
			var subchild = transform.childCount > index ? transform.GetChild(index) : null;

			if (subchild != null && subchild.name == "Sub0" + index) {
				DestroyImmediate(subchild.gameObject);
			}
		}

		private void RemoveDecoration() {
			// The decoration is looked for only as the last child, so a decoration with another
			// child after it is not found.
			var decoration = transform.childCount > 0 ? transform.GetChild(transform.childCount - 1) : null;

			if (decoration != null && decoration.name == "Decoration") {
				DestroyImmediate(decoration.gameObject);
			}
		}

		private void SetDecoration(Sprite decorationSprite, bool randomDecorationOffset) {
			// Same last-child convention as RemoveDecoration, so repeated calls reuse one
			// decoration object.
			var decoration = transform.childCount > 0 ? transform.GetChild(transform.childCount - 1) : null;

			// wrong child
			if (decoration != null && decoration.name != "Decoration") {
				decoration = null;
			}
			
			if (decoration == null) {
				decoration = new GameObject("Decoration").transform;
				decoration.SetParent(transform, false);
				decoration.SetAsLastSibling();
				decoration.gameObject.isStatic = true;
				decoration.gameObject.AddComponent<SpriteRenderer>();
			}

			var position = Vector3.zero;
			if (randomDecorationOffset) {
				// Keeps the sprite inside a two-unit square centred on the tile; for example, a
				// sprite 0.5 wide gets an x offset between -0.75 and 0.75.
				position = new Vector3(
					Random.Range(-1 + decorationSprite.bounds.size.x / 2, 1 - decorationSprite.bounds.size.x / 2),
					Random.Range(-1 + decorationSprite.bounds.size.y / 2, 1 - decorationSprite.bounds.size.y / 2),
					0
				);
			}

			// Sets the offset relative to the tile, replacing any previous one.
			decoration.localPosition = position;
			var sr = decoration.GetComponent<SpriteRenderer>();
			sr.sortingLayerName = DecorationSortingLayerName;
			sr.sprite = decorationSprite;
		}
	}
}
