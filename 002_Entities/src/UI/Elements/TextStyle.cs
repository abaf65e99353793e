/*
 * Applies a named preset to the UI Text on the same object. The StyleParams extension maps each
 * Style value to a shared, read-only TextStyleParams holding size, colour, optional alignment and
 * font style; the font comes from UIAssetProvider.Default each time it is read. SetStyle runs at
 * Start and, since the component also executes in edit mode, from OnValidate on each inspector
 * change. Adding a Style value needs a matching case in StyleParams, or applying it throws.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
    /// <summary>
    /// Use this in editor to preview UI style.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(Text))]
    public class TextStyle : MonoBehaviour
    {
        public enum Style
        {
            /// <summary>
            /// Unity stores the chosen value as its integer, so inserting or reordering entries
            /// changes what existing components show.
            /// </summary>
            H1, H2, Text, Button, Toggle,
            EntityDetailTitle, EntityProductionProductName,
            ResourcesAmount,
            ActionTooltipTitle, ActionTooltipDescription,
            MessagesPanelAuthor, MessagesPanelMessage,
            HealthPoints, EnergyPoints,
            IdleWorkerCount,
            WorldFlashText,
            TextSmall, TextExtraSmall,
            DialogueTitle, DialogueText,
            CreditsTitle, CreditsText
        }

        [SerializeField] private Style _style;

        private void Start()
        {
            SetStyle();
        }

        private void SetStyle()
        {
            // RequireComponent keeps a Text on this object, and this lookup relies on it.
            var text = GetComponent<Text>();
            var styleParams = _style.StyleParams();
            text.font = styleParams.Font;
            text.fontSize = styleParams.FontSize;
            text.color = styleParams.TextColor;
            text.fontStyle = styleParams.FontStyle;
            // A null anchor in the preset keeps the Text's current alignment: Text leaves it
            // alone, while Button forces MiddleCenter.
            text.alignment = styleParams.TextAnchor ?? text.alignment;
        }

        private void OnValidate()
        {
            // Font reads UIAssetProvider.Default, so styling is skipped while it is null rather
            // than failing inside TextStyleParams.Font.
            if (UIAssetProvider.Default == null) return;
            SetStyle();
        }
    }

    /// <summary>
    /// Each preset is built once and shared by every component using that style; the immutable
    /// fields keep one component from changing another's look.
    /// </summary>
    static class StyleExtensions
    {
        /// <summary>
        /// Presets given only size and colour get Normal font style and no forced alignment, e.g.
        /// DialogueText is 20 pt, white, Normal, alignment untouched.
        /// </summary>
        static readonly TextStyleParams DialogueTitle = new TextStyleParams(22, new Color32(255, 160, 0, 255), fontStyle: FontStyle.Bold);
        static readonly TextStyleParams DialogueText = new TextStyleParams(20, Color.white);
        
        static readonly TextStyleParams H1 = new TextStyleParams(24, Color.white, fontStyle: FontStyle.Bold);
        static readonly TextStyleParams H2 = new TextStyleParams(20, Color.white, fontStyle: FontStyle.Bold);
        static readonly TextStyleParams Text = new TextStyleParams(16, Color.white, fontStyle: FontStyle.Bold);
        static readonly TextStyleParams TextSmall = new TextStyleParams(12, Color.white, fontStyle: FontStyle.Bold);
        static readonly TextStyleParams TextExtraSmall = new TextStyleParams(9, Color.white, fontStyle: FontStyle.Bold);
        static readonly TextStyleParams Button = new TextStyleParams(16, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
        static readonly TextStyleParams Toggle = new TextStyleParams(18, Color.white, TextAnchor.MiddleLeft, FontStyle.Bold);
        static readonly TextStyleParams IdleWorkerCount = new TextStyleParams(17, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
        
        static readonly TextStyleParams EntityDetailTitle = new TextStyleParams(24, Color.white);
        static readonly TextStyleParams EntityProductionProductName = new TextStyleParams(15, Color.white);
        static readonly TextStyleParams ResourcesAmount = new TextStyleParams(14, Color.white);
        
        static readonly TextStyleParams ActionTooltipTitle = new TextStyleParams(18, Color.white, fontStyle: FontStyle.Bold);
        static readonly TextStyleParams ActionTooltipDescription = new TextStyleParams(14, Color.white);
         
        static readonly TextStyleParams MessagesPanelAuthor = new TextStyleParams(16, Color.yellow);
        static readonly TextStyleParams MessagesPanelMessage = new TextStyleParams(14, Color.white);
        
        static readonly TextStyleParams HealthPoints = new TextStyleParams(17, new Color(0.4f, 1, 0.4f), fontStyle: FontStyle.Bold);
        static readonly TextStyleParams EnergyPoints = new TextStyleParams(17, new Color(243/255f, 0, 1), fontStyle: FontStyle.Bold);

        static readonly TextStyleParams CreditsTitle = new TextStyleParams(28, new Color(1, 0.7f, 0.4f), TextAnchor.MiddleCenter,FontStyle.Bold);
        static readonly TextStyleParams CreditsText = new TextStyleParams(22, Color.white, TextAnchor.MiddleCenter);
        
        static readonly TextStyleParams WorldFlashText = new TextStyleParams(22, Color.cyan, TextAnchor.MiddleCenter,FontStyle.Bold);

        /// <summary>
        /// Returns the preset with one case per enum value. An unmapped value, including an integer
        /// cast outside the enum, throws ArgumentOutOfRangeException, which would surface from
        /// Start or OnValidate.
        /// </summary>
        public static TextStyleParams StyleParams(this TextStyle.Style value)
        {
            switch (value)
            {
                case TextStyle.Style.DialogueText:
                    return DialogueText;
                case TextStyle.Style.DialogueTitle:
                    return DialogueTitle;
                case TextStyle.Style.Button:
                    return Button;
                case TextStyle.Style.Toggle:
                    return Toggle;
                case TextStyle.Style.Text:
                    return Text;
                case TextStyle.Style.TextSmall:
                    return TextSmall;
                case TextStyle.Style.TextExtraSmall:
                    return TextExtraSmall;
                
                case TextStyle.Style.H1:
                    return H1;
                case TextStyle.Style.H2:
                    return H2;
                
                case TextStyle.Style.EntityDetailTitle:
                    return EntityDetailTitle;
                case TextStyle.Style.EntityProductionProductName:
                    return EntityProductionProductName;
                case TextStyle.Style.ResourcesAmount:
                    return ResourcesAmount;
                
                case TextStyle.Style.ActionTooltipTitle:
                    return ActionTooltipTitle;
                case TextStyle.Style.ActionTooltipDescription:
                    return ActionTooltipDescription;
                
                case TextStyle.Style.MessagesPanelAuthor:
                    return MessagesPanelAuthor;
                case TextStyle.Style.MessagesPanelMessage:
                    return MessagesPanelMessage;
                
                case TextStyle.Style.HealthPoints:
                    return HealthPoints;
                case TextStyle.Style.EnergyPoints:
                    return EnergyPoints;
                
                case TextStyle.Style.WorldFlashText:
                    return WorldFlashText;
                    
                case TextStyle.Style.IdleWorkerCount:
                    return IdleWorkerCount;
                
                case TextStyle.Style.CreditsTitle:
                    return CreditsTitle;
                case TextStyle.Style.CreditsText:
                    return CreditsText;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    /// <summary>
    /// Immutable bundle of text settings; a null TextAnchor means leave the Text's alignment
    /// unchanged.
    /// </summary>
    class TextStyleParams
    {
        public readonly int FontSize;
        public readonly Color TextColor;
        public readonly TextAnchor? TextAnchor;
        public readonly FontStyle FontStyle;

        /// <summary>
        /// The optional parameters default to no alignment override and FontStyle.Normal, so
        /// callers name fontStyle when they skip the anchor.
        /// </summary>
        public TextStyleParams(int fontSize, Color textColor, TextAnchor? textAnchor = null, FontStyle fontStyle = FontStyle.Normal)
        {
            FontSize = fontSize;
            TextColor = textColor;
            TextAnchor = textAnchor;
            FontStyle = fontStyle;
        }

        /// <summary>
        /// Computed on every read, so the static presets never touch UIAssetProvider until a style
        /// is applied, and they pick up whatever font it holds at that moment.
        /// </summary>
        public Font Font => UIAssetProvider.Default.UserInterfaceFont;
    }
}
