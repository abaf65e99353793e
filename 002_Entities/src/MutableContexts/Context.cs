/*
 * Describes a 3x3 neighbourhood pattern of ContextRelation values together with a list of sprites
 * that fit it. The char constructor maps '?', 'x' and '-' to Hybrid, Current and Border.
 * CreateContext then fills places row by row, and callers pick a sprite by index with
 * GetRandomSpriteIndex and GetSprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MutableContexts {
	public enum ContextRelation {
		Hybrid,
		Current,
		Border
	}

	public class Context {
		public ContextRelation[,] places;

		public Context(Sprite sprite, IList<ContextRelation> values) : this(values) {
			AddSprite(sprite);
		}

		public List<Sprite> sprites = new List<Sprite>();

		/// <summary>
		/// Accepts at most nine chars, since more would overrun the array; with fewer, the
		/// remaining cells keep the enum default, Hybrid.
		/// </summary>
		public Context(IList<char> values) {
			var counter = 0;
			var relations = new ContextRelation[9];
			
			foreach (var value in values) {
				relations[counter] = _translateCharToRelation(value);
				counter += 1;
			}
			
			CreateContext(relations);
		}
		public Context(IList<ContextRelation> values) {
			CreateContext(values);
		}

		private ContextRelation _translateCharToRelation(char x) {
			switch (x) {
				case '?':
					return ContextRelation.Hybrid;
				case 'x':
					return ContextRelation.Current;
				case '-':
					return ContextRelation.Border;
			}

			// Any other character is treated as Border.
			return ContextRelation.Border;
		}

		/// <summary>
		/// Needs at least nine values; cell [i, j] takes values[i * 3 + j], so values[4] becomes
		/// the centre, places[1, 1].
		/// </summary>
		public void CreateContext(IList<ContextRelation> values) {
			places = new ContextRelation[3, 3];
			var counter = 0;
			for (var i = 0; i < 3; i++) {
				for (var j = 0; j < 3; j++) {
					places[i, j] = values[counter];
					counter += 1;
				}
			}
		}

		public Context AddSprite(Sprite sprite) {
			sprites.Add(sprite);
			return this;
		}

		public uint GetRandomSpriteIndex() {
			// The integer Random.Range excludes its upper bound, so the result is 0 to Count - 1,
			// or 0 when the list is empty.
			return (uint)Random.Range(0, sprites.Count);
		}

		public Sprite GetSprite(uint index) {
			// An index outside the list falls back to the first sprite.
			return index < sprites.Count ? sprites[(int)index] : sprites[0];
		}
	}
}
