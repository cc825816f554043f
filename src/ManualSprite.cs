/*
 * Adds two Vector2 fields to SpriteRoot; changing either makes SpriteMirror.DidChange true.
 */
using UnityEngine;

public class ManualSprite : SpriteRoot
{
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
}
