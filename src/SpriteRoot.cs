/*
 * Base sprite component holding one flag, which SpriteMirror.DidChange clears on a change.
 */
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public bool uvsInitialized;
}
