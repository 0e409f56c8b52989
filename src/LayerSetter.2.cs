/*
 * At Start, casts the serialized layer number to BH6Constants.GameLayer and applies it through
 * GameUtility to this object and its children.
 */
using UnityEngine;

public class LayerSetter : MonoBehaviour
{
	[SerializeField]
	private int layer;

	private void Start()
	{
		GameUtility.SetLayerRecursively(base.gameObject, (BH6Constants.GameLayer)this.layer);
	}
}
