// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage,
// Text), RectMask2D and mesh effects. They keep their values for the scripts and draw nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;

        private Color _color = Color.white;
        private Material _material;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (_defaultGraphicMaterial == null)
                {
                    _defaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                }

                return _defaultGraphicMaterial;
            }
        }

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get => _material != null ? _material : defaultMaterial;
            set => _material = value;
        }

        public virtual Material materialForRendering => material;

        public virtual Texture mainTexture => null;

        public RectTransform rectTransform
        {
            get
            {
                var result = transform as RectTransform;
                return result != null ? result : GetComponent<RectTransform>();
            }
        }

        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var result = GetComponent<CanvasRenderer>();
                return result != null ? result : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>
        /// This is always -1 here. Unity reports the canvas renderer's absolute depth, which is -1
        /// only for a graphic that is not drawn.
        /// </summary>
        public int depth => -1;

        /// <summary>
        /// These dirty and rebuild calls do nothing in this stub. In Unity they queue the graphic
        /// for a layout, mesh or material rebuild.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
        }

        public virtual void SetNativeSize()
        {
        }

        // There are no tweens: a cross fade takes its end value at once (on the CanvasRenderer, as in the engine).
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var current = canvasRenderer.GetColor();
            var result = new Color(useRGB ? targetColor.r : current.r, useRGB ? targetColor.g : current.g,
                useRGB ? targetColor.b : current.b, useAlpha ? targetColor.a : current.a);
            canvasRenderer.SetColor(result);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled && EventSystem.ContainsScreenPoint(rectTransform, canvas, sp);
        }
    }

    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }

        public virtual void RecalculateClipping()
        {
        }

        public virtual void RecalculateMasking()
        {
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        public enum OriginHorizontal
        {
            Left = 0,
            Right = 1
        }

        public enum OriginVertical
        {
            Bottom = 0,
            Top = 1
        }

        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        public bool useSpriteMesh { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        public Sprite activeSprite => overrideSprite != null ? overrideSprite : sprite;

        public bool hasBorder => activeSprite != null && activeSprite.border.sqrMagnitude > 0f;

        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        /// <summary>
        /// This divides by a fixed 100, where Unity divides by the canvas's reference pixels per
        /// unit. So a sprite at 200 pixels per unit gives 2, and its 64 by 64 rect prefers 32 by
        /// 32, whatever the canvas says.
        /// </summary>
        public float pixelsPerUnit => activeSprite != null ? activeSprite.pixelsPerUnit / 100f : 1f;

        public float preferredWidth => activeSprite != null ? activeSprite.rect.width / pixelsPerUnit : 0f;

        public float preferredHeight => activeSprite != null ? activeSprite.rect.height / pixelsPerUnit : 0f;

        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (activeSprite != null && rt != null)
            {
                rt.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Rect _uvRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get; set; }

        public Rect uvRect
        {
            get => _uvRect;
            set => _uvRect = value;
        }

        public override Texture mainTexture => texture;

        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (texture != null && rt != null)
            {
                rt.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
            }
        }
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;

        public override Texture mainTexture => null;

        // No glyphs are laid out: sizes are estimated from the character count and the font size.
        public virtual float preferredWidth
        {
            get
            {
                var longest = 0;
                foreach (var line in _text.Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }

                return longest * fontSize * 0.5f;
            }
        }

        public virtual float preferredHeight => _text.Split('\n').Length * fontSize * lineSpacing;

        /// <summary>
        /// This is fixed at 1 here. Unity derives it from the canvas scale factor and the font, so
        /// sizes on a scaled canvas can differ.
        /// </summary>
        public float pixelsPerUnit => 1f;

        public void FontTextureChanged()
        {
        }
    }

    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform
        {
            get
            {
                var result = transform as RectTransform;
                return result != null ? result : GetComponent<RectTransform>();
            }
        }

        public Vector4 padding { get; set; }

        public Rect canvasRect
        {
            get
            {
                // This rect is built from world corners. Unity first maps the corners into the
                // canvas's local space, so the two agree only when the canvas has no offset,
                // rotation or scale.
                var corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // The padding and eventCamera play no part in this test, though Unity's check uses
            // both.
            return !isActiveAndEnabled || EventSystem.ContainsScreenPoint(rectTransform, GetComponentInParent<Canvas>(), sp);
        }

        /// <summary>
        /// This is empty, so children are never clipped. In Unity it clips the masked graphics to
        /// the rect.
        /// </summary>
        public virtual void PerformClipping()
        {
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
    }

    public class Shadow : BaseMeshEffect
    {
        private Vector2 _effectDistance = new Vector2(1f, -1f);

        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public bool useGraphicAlpha { get; set; } = true;

        public Vector2 effectDistance
        {
            get => _effectDistance;
            set => _effectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f));
        }
    }

    public class Outline : Shadow
    {
    }

    public class PositionAsUV1 : BaseMeshEffect
    {
    }
}
