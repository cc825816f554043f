/// <summary>
/// Caches what a SpriteRoot shows so a change can be noticed. SpriteRoot itself holds nothing to
/// compare; subclasses mirror their own sprite's fields.
/// </summary>
public class SpriteRootMirror
{
	public virtual void Mirror( SpriteRoot s )
	{
	}

	public virtual bool DidChange( SpriteRoot s )
	{
		return false;
	}
}
