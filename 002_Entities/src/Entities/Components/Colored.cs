/*
 * Tints a sprite through its own copy of a shift material: the first access to the private
 * Material property clones the assigned material, and every setter then writes shader properties
 * such as _Color, _TransitionTex and _Cutoff on that copy. Start and OnValidate push the stored
 * shift color and hand the copy to the sibling SpriteRenderer, so a SpriteRenderer must be on the
 * same GameObject.
 */
using UnityEngine;

namespace Entities.Components
{
    public class Colored : MonoBehaviour
    {
        public static readonly Color DefaultColor = new Color32(255,255,255,255);

        [SerializeField]
        private Color _colorShift = DefaultColor;
        [SerializeField]
        private Material _colorShiftMaterial;

        /// <summary>
        /// Clones the material once and caches it in _materialLazy, so edits reach only this
        /// component's sprite and not other users of the shared material asset.
        /// </summary>
        private Material Material
        {
            get
            {
                if(_materialLazy != null)
                {
                    return _materialLazy;
                }
                if(_colorShiftMaterial == null)
                {
                    Debug.Log(this);
                }
                _materialLazy = new Material(_colorShiftMaterial);
                return _materialLazy;
            }
        }
        public Material ColorShiftMaterial => _colorShiftMaterial;
        private Material _materialLazy;

        /// <summary>
        /// The fields are set right after AddComponent and before Unity calls Start, so Start
        /// applies this color and material.
        /// </summary>
        public static Colored AddTo(GameObject gameObject, Color32 color, Material colorShiftMaterial)
        {
            var colored = gameObject.AddComponent<Colored>();
            colored._colorShiftMaterial = colorShiftMaterial;
            colored._colorShift = color;
            return colored;
        }

        private void Start()
        {
            Material.SetColor("_Color", _colorShift);
            GetComponent<SpriteRenderer>().material = Material;
        }

        public void Reinit(Color32 color)
        {
            _colorShift = color;
            Material.SetColor("_Color", _colorShift);
        }

        public void SetColorShift(Color color)
        {
            _colorShift = color;
            if(Material == null)
            {
                return;
            }
            Material.SetColor("_Color", _colorShift);
        }

        public void ResetColor()
        {
        }

        /// <summary>
        /// _colorShift keeps its own alpha, so a later SetColorShift or Reinit writes that stored
        /// color and undoes this alpha.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            Material.SetColor("_Color", new Color(_colorShift.r, _colorShift.g, _colorShift.b, alpha));    
        }

        public void SetTransitionTexture(Texture2D transition)
        {
            Material.SetTexture("_TransitionTex", transition);
        }

        public void SetCutout(float value)
        {
            Material.SetFloat("_Cutoff", value);
        }

        private void OnValidate()
        {
            if(_colorShiftMaterial == null)
            {
                return;
            }
            Material.SetColor("_Color", _colorShift);
            GetComponent<SpriteRenderer>().material = Material;
        }
    }
}
