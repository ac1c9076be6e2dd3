/*
 * An asset holding TextMeshPro sprite assets and glyph tables. There is one keyboard-and-mouse set
 * with its mouse glyphs, and one entry per joystick map with a sprite asset, an overlay variant
 * and glyphs mapping element identifier ids to sprite ids.
 */
using System;
using Rewired.Data.Mapping;
using UnityEngine;
using TMPro;
using Rewired;

[CreateAssetMenu(fileName = "ControlGlyphs")]
public class ControlGlyphs : ScriptableObject
{
    [SerializeField] public TMP_SpriteAsset keyboardAndMouseSpriteAsset;
    [SerializeField] public TMP_SpriteAsset keyboardAndMouseSpriteAssetOverlay;
    [SerializeField] public GlyphEntry[] mouseGlyphs;
    [SerializeField] public ControllerEntry[] controllers;

    /// <summary>
    /// A value of -1 marks that no glyph is assigned; the same holds for dpadGlyphId and glyphId.
    /// </summary>
    [SerializeField] public int arrowsGlyphId = -1;

    [Serializable]
    public class ControllerEntry
    {
        public HardwareJoystickMap joystick;
        public TMP_SpriteAsset spriteAsset;
        public TMP_SpriteAsset spriteAssetOverlay;
        public GlyphEntry[] glyphs;

        public int dpadGlyphId = -1;
    }

    [Serializable]
    public class GlyphEntry
    {
        public int elementIdentifierId;
        public int glyphId = -1;

        /// <summary>
        /// Ignores axisRange and returns the single glyphId for every range.
        /// </summary>
        public int GetGlyph(AxisRange axisRange)
        {
            return glyphId;
        }
    }
}
