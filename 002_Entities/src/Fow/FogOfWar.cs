/*
 * Keeps one fog grid per player, with one byte per tile running from 255 (fogged) down to 0
 * (visible), and shows grid 0 on a sprite plane stretched over the map. Each frame, registered
 * FogOfWarUnits are drawn into the grids through the drawer and Unfog, within a millisecond budget
 * and optionally on a thread pool. Once every unit has been drawn, grid 0 is uploaded, blurred and
 * set as the plane's mask, and all grids fade toward partial fog. Queries such as IsInFog and
 * VisibilityOfArea read the same grids.
 */
using UnityEngine;
using Utils;
using Services;
using System.Collections.Generic;
using System.Diagnostics;

namespace Fow
{
    public class FogOfWar : MonoBehaviour
    {
		[SerializeField] private Sprite _fogPlaneSprite;
        [SerializeField] private Material _fogPlaneMaterial;
		[SerializeField] private Material _blurMaterial;
		public FilterMode filterMode = FilterMode.Bilinear;
		public int blurAmount;
        public int blurIterations;
        public FogOfWarBlurType blurType;
		[Range(0f, 1f)]
		public float outsideFogStrength = 1f;
		[Range(0f, 1f)]
		public float partialFogAmount = 0.5f;
		private float _fadeAmount;
		public float fadeSpeed;

		[Header("Multithreading")]
		public bool multithreaded = false;
		[Range(2, 8)]
		public int threads = 2;
		public double maxMillisecondsPerFrame = 20;
		private FogOfWarThreadPool _threadPool = null;
		private volatile int _currentUnitProcessing = 0;
		private float _timeSinceLastUpdate = 0;

		[SerializeField] private Texture2D _fogTexture;
		[SerializeField] private Texture _finalFogTexture;
		public GameObject FogPlane;
		[SerializeField, HideInInspector] private Vector2 _mapSize;
		[SerializeField, HideInInspector] private Vector2 _mapCenter;
		[SerializeField, HideInInspector] private float _mapDistance;
		[SerializeField, HideInInspector] private int _numberOfPlayers;
		/// <summary>
		/// Indexed as [player][y * width + x]; index 0 is the grid shown on screen and returned by
		/// ActivePlayerFogValues.
		/// </summary>
		private byte[][] _fogValues;
		private FogOfWarDrawerSoftware _drawer;
		private FogOfWarBlur _blur;
		private static FogOfWar _default;
		private Stopwatch _stopwatch = new Stopwatch();

		public delegate void UnfogDelegate(int x, int y, byte v, int fogGroup);
        [SerializeField, HideInInspector] private List<FogOfWarUnit> _registeredUnits = new List<FogOfWarUnit>();

        public Texture FinalFogTexture {
            get { return _finalFogTexture; }
        }

        public byte[] ActivePlayerFogValues {
            get {
                return _fogValues.Length > 0
                    ?  _fogValues[0]
                    : new byte[0];
            }
        }

		/// <summary>
		/// The instance is cached after the first scene search and is searched for again only once
		/// the cached object has been destroyed.
		/// </summary>
		public static FogOfWar Default {
			get {
				if (_default == null) {
					_default = FindObjectOfType<FogOfWar>();
				}
				return _default;
			}
		}

        public void RegisterUnit(FogOfWarUnit unit) {
            if(!_registeredUnits.Contains(unit)) {
                _registeredUnits.Add(unit);
            }
        }

        public void DeregisterUnit(FogOfWarUnit unit) {
            if(_registeredUnits.Contains(unit)) {
                _registeredUnits.Remove(unit);
            }
        }

		private void OnEnable() {
			_blur = new FogOfWarBlur(_blurMaterial);

			Maps.Map map = Maps.Map.Default;

			FogPlane = new GameObject(name: "FogPlane");
			FogPlane.AddComponent<SpriteRenderer>();
			FogPlane.GetComponent<SpriteRenderer>().material = new Material(_fogPlaneMaterial);
			FogPlane.GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.Fog.SortingLayerName();
			FogPlane.GetComponent<SpriteRenderer>().sprite = _fogPlaneSprite;
			// The plane is centred on the map and scaled by its tile counts; for example, a 64 by
			// 32 map gives position (32, 16) and scale (64, 32).
			FogPlane.transform.position = new Vector3(map.Columns / 2.0f, map.Rows / 2.0f, 0);
			FogPlane.transform.localScale = new Vector3(map.Columns, map.Rows, 1);

            _mapSize = new Vector2(Maps.Map.Default.Columns,Maps.Map.Default.Rows);
			_mapCenter = _mapSize / 2;
			_mapDistance = Mathf.Max(Maps.Map.Default.Columns, Maps.Map.Default.Rows);

            _numberOfPlayers = PlayerManager.Default.GetAllPlayers().Count;

			Reinitialize();
			
			// Alpha8 holds one byte per texel, so a width by height grid loads as raw data without
			// conversion.
			_fogTexture = new Texture2D((int)_mapSize.x, (int)_mapSize.y, TextureFormat.Alpha8, false) {
				wrapMode = TextureWrapMode.Clamp,
				filterMode = filterMode
			};
			_fogTexture.LoadRawTextureData(_fogValues[0]);
			_fogTexture.Apply();
			_finalFogTexture = _blur.Apply(_fogTexture, GetMapSize(), blurAmount, blurIterations, blurType);
        }

		private void OnDisable() {
            if (FogPlane != null) {
				Destroy(FogPlane);
                FogPlane = null;

                foreach (FogOfWarUnit unit in _registeredUnits) {
                    if (unit == null) {
                        continue;
                    }

                    // Objects that handle Show are told to reappear once the fog plane is gone;
                    // objects without that method are passed over.
                    unit.gameObject.SendMessage("Show", SendMessageOptions.DontRequireReceiver);
                }
			}
		}

        /// <summary>
        /// Seeds grid 0 with saved data and fills every other player's grid with 255; a zero count
        /// or null data changes nothing. Reinitialize keeps these arrays only if the player count
        /// and map area match.
        /// </summary>
        public void PresetFowData(byte[] activePlayerData, int numberOfPlayers) {
            if(numberOfPlayers == 0 || activePlayerData == null) {
                return;
            }

            _fogValues = new byte[numberOfPlayers][];

            int fogSize = activePlayerData.Length;

            _fogValues[0] = activePlayerData;

            for(int i = 1; i < _fogValues.Length; i++) {
                _fogValues[i] = new byte[fogSize];
                for(int j = 0; j < _fogValues[i].Length; j++) {
                    _fogValues[i][j] = 255;
                }
            }
        }

		public Vector2 GetMapSize()
		{
			return _mapSize;
		}

        public Vector3 GetMapCenter() {
            return _mapCenter;
        }

        public float GetMapDistance() {
            return _mapDistance;
        }

        void Reinitialize() {
			if (_drawer == null) {
                _drawer = new FogOfWarDrawerSoftware();
			}

            _drawer.Initialise(GetMapDistance(), GetMapCenter(), GetMapSize());
			
            // Existing grids are kept only if there is exactly one per player; each grid is then
            // kept only if its length equals width times height, and is otherwise refilled with
            // 255.
            _fogValues = _fogValues != null && _fogValues.Length == _numberOfPlayers ? _fogValues : new byte[_numberOfPlayers][];
            int mapSize = (int)GetMapSize().x * (int)GetMapSize().y;

            for (int fog = 0; fog < _fogValues.Length; fog++) {
                if (_fogValues[fog] != null && _fogValues[fog].Length == mapSize) {
                    continue;
                }

                _fogValues[fog] = new byte[mapSize];
                for (int i = 0; i < _fogValues[fog].Length; i++) {
                    _fogValues[fog][i] = 255;
                }
            }
		}

        byte GetFogValue(Vector3 position, int fogGroup) {
            if (!enabled) {
                return 0;
            }

            // The position is clamped to the map and truncated; for example, (3.7, 2.2) on a
            // 64-wide map reads index 2 * 64 + 3 = 131.
            Vector2 p = position;
            p.x = Mathf.Clamp(p.x, 0, GetMapSize().x - 1);
            p.y = Mathf.Clamp(p.y, 0, GetMapSize().y - 1);
            return _fogValues[fogGroup][(int)p.y * (int)_mapSize.x + (int)p.x];
        }

        public bool IsInFog(Vector3 position, byte minfog, int fogGroup) {
            return GetFogValue(position, fogGroup) > minfog;
        }

        /// <summary>
        /// Here minfog is a fraction from 0 to 1; for example, 0.5 becomes byte 127.
        /// </summary>
        public bool IsInFog(Vector3 position, float minfog, int fogGroup) {
            return IsInFog(position, (byte)(minfog * 255), fogGroup);
        }

        /// <summary>
        /// Complete fog means a stored value above 240.
        /// </summary>
        public bool IsInCompleteFog(Vector3 position, int fogGroup) {
            return IsInFog(position, (byte)240, fogGroup);
        }

        /// <summary>
        /// Partial fog means any value above 20, so completely fogged tiles count as well.
        /// </summary>
        public bool IsInPartialFog(Vector3 position, int fogGroup) {
            return IsInFog(position, (byte)20, fogGroup);
		}

		public float VisibilityOfArea(Bounds worldbounds, int fogGroup)
		{
			Vector2 worldMin = worldbounds.min;
			Vector2 worldMax = worldbounds.max;
			// Bounds are rounded to whole tiles and clamped, and the loops exclude the max edge;
			// for example, min (1.4, 2.6) and max (3.6, 4.2) cover x 1 to 3 at y 3, which is three
			// tiles.
			int clampedMinX = Mathf.Clamp(Mathf.RoundToInt(worldMin.x), 0, (int)GetMapSize().x);
			int clampedMaxX = Mathf.Clamp(Mathf.RoundToInt(worldMax.x), 0, (int)GetMapSize().x);
			int clampedMinY = Mathf.Clamp(Mathf.RoundToInt(worldMin.y), 0, (int)GetMapSize().y);
			int clampedMaxY = Mathf.Clamp(Mathf.RoundToInt(worldMax.y), 0, (int)GetMapSize().y);
			float totalInverseVisibility = 0.0f;
			int numPixels = 0;

            for (int y = clampedMinY; y < clampedMaxY; y++)
			{
				for (int x = clampedMinX; x < clampedMaxX; x++)
				{
					numPixels++;
                    totalInverseVisibility += _fogValues[fogGroup][y * (int)GetMapSize().x + x] / (float)255;
				}
			}

			// Return a value between 0-1 that indicates the average inverted visibility over all map tiles overlapping worldBounds.
			// 0  = visible
			// 1 = invisible.
			return totalInverseVisibility / (float)numPixels;
		}


		/// <summary>
		/// Resumes at _currentUnitProcessing and draws units until the list ends or the time budget
		/// runs out, with the cursor keeping its place across frames.
		/// </summary>
		void ProcessUnits() {
            _stopwatch.Reset();
            _stopwatch.Start();
            // This factor converts stopwatch ticks to milliseconds.
            double msPerFrame = 1000.0 / Stopwatch.Frequency;

            while (_currentUnitProcessing < _registeredUnits.Count) {
				FogOfWarUnit unit = _registeredUnits[_currentUnitProcessing];
                FogOfWarShape shape = unit.GetShape();

                if (multithreaded) {
					// In threaded mode the draw is only queued, so Update waits for hasAllFinished
					// before uploading.
					_threadPool.Run(() => _drawer.Draw(shape, unit.FogGroup, Unfog));
				}
				else {
                    _drawer.Draw(shape, unit.FogGroup, Unfog);
                }

                // On an overrun the loop stops before advancing the cursor, so this unit is drawn
                // again on the next call.
                if(_stopwatch.ElapsedTicks * msPerFrame >= maxMillisecondsPerFrame) {
                    break;
                }

                _currentUnitProcessing++;
			}
            _stopwatch.Stop();
        }

		private void Update() {
			if (multithreaded) {
				if (_threadPool == null) {
					_threadPool = new FogOfWarThreadPool();
                    threads = Mathf.Clamp(threads, 2, 8);
					_threadPool.maxThreads = threads;
				}

				_threadPool.Clean();
			}
			else if (_threadPool != null) {
				_threadPool.StopAllThreads();
				_threadPool = null;
			}

			_timeSinceLastUpdate += Time.deltaTime;

			// A cycle closes only when every unit has been drawn and, in threaded mode, all queued
			// draws are finished; the cursor then restarts at 0.
			if (_currentUnitProcessing >= _registeredUnits.Count) {
				if (!multithreaded || _threadPool.hasAllFinished) {
					_currentUnitProcessing = 0;

					_fogTexture.LoadRawTextureData(_fogValues[0]);
					_fogTexture.Apply();
					_finalFogTexture = _blur.Apply(_fogTexture, GetMapSize(), blurAmount, blurIterations, blurType);
                    // Here fadeSpeed is a fraction applied once per cycle; for example, 0.02 gives
                    // a step of 5. The fade runs after the upload, so it shows on the next cycle.
                    _fadeAmount = fadeSpeed;
                    byte v = (byte)(_fadeAmount * 255);
					if (v > 0)
						Fade((byte)(partialFogAmount * 255), v);
						
					_timeSinceLastUpdate = 0;
                    FogPlane.GetComponent<SpriteRenderer>().material.SetTexture("_MaskTex", _finalFogTexture);
				}
			}
            ProcessUnits();
		}

		/// <summary>
		/// Raises only the values below to, and never past it, so seen tiles drift back to partial
		/// fog; for example, with to 127 and amount 5, a value of 125 becomes 127.
		/// </summary>
		void Fade(int to, int amount) {
			for (int fog = 0; fog < _fogValues.Length; fog++) {
				for (int i = 0; i < _fogValues[fog].Length; i++) {
					if (_fogValues[fog][i] < to) {
						_fogValues[fog][i] = (byte)Mathf.Min(_fogValues[fog][i] + amount, to);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the lowest value a tile receives, so overlapping sights never re-fog a tile.
		/// </summary>
		void Unfog(int x, int y, byte v, int fogGroup) {
			int index = y * (int)GetMapSize().x + x;
            if (_fogValues[fogGroup][index] > v) {
				_fogValues[fogGroup][index] = v;
			}
		}
    }
}
