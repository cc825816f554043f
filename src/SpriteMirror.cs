/*
 * Stores a ManualSprite's lowerLeftPixel and pixelDimensions with the base mirrored state.
 * DidChange reports a change when either differs and clears uvsInitialized on the sprite so its
 * UVs are set up again.
 */
using UnityEngine;

public class SpriteMirror : SpriteRootMirror
{
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
	
	public SpriteMirror()
	{
	}
	
	public override void Mirror( SpriteRoot s )
	{
		base.Mirror( s );
		
		lowerLeftPixel = ((ManualSprite)s).lowerLeftPixel; 	
		pixelDimensions = ((ManualSprite)s).pixelDimensions;
	}

	public override bool DidChange( SpriteRoot s )
	{
		if( base.DidChange( s ) ) return true;
		
		if( ((ManualSprite)s).lowerLeftPixel != lowerLeftPixel ){
			s.uvsInitialized = false;			
			return true;
		}	
		if( ((ManualSprite)s).pixelDimensions != pixelDimensions ){
			s.uvsInitialized = false;				
			return true;
		}
				
		return false;
	}
}
