/*
 * Texture helpers: isBogus tells the engine's 8x8 question-mark texture, which WWW.texture gives
 * when the downloaded data is not an image, from a real picture.
 */
using UnityEngine;

namespace UnityExtensions
{
	public static class TextureExtensions
	{
		public static bool isBogus(this Texture2D texture)
		{
			return texture.width == 8 && texture.height == 8;
		}
	}
}
