/*
 * Plays the board's gem effects for the current battle: the burst where a gem is destroyed and the
 * flash where a skill converts one gem colour into another. Effects are prefabs indexed by
 * Tile.TileType (red, blue, green, yellow, purple/healing...); a missing entry plays nothing.
 */
using UnityEngine;

public class GemEffectManager : MonoSingleton<GemEffectManager>
{
	[SerializeField] private GameObject[] m_burstEffects;
	[SerializeField] private GameObject[] m_convertEffects;
	/// <summary>Seconds an effect lives before it is removed.</summary>
	[SerializeField] private float m_effectLifetime = 1f;

	protected override bool isPersistent
	{
		get { return false; }
	}

	public void PlayBurstEffect(Tile tile)
	{
		Play(m_burstEffects, tile.Type, tile.transform.position);
	}

	/// <summary>Plays the effect of the colour the gem turns into, over the converted gem.</summary>
	public void PlayConvertGemFx(Tile.TileType from, Tile.TileType to, Transform target)
	{
		Play(m_convertEffects, to, target.position);
	}

	void Play(GameObject[] effects, Tile.TileType type, Vector3 position)
	{
		int index = (int)type;
		if (effects == null || index < 0 || index >= effects.Length || effects[index] == null)
		{
			return;
		}
		GameObject fx = (GameObject)Instantiate(effects[index], position, Quaternion.identity);
		Destroy(fx, m_effectLifetime);
	}
}
