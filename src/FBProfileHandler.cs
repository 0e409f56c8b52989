/*
 * Shows a friend's name and profile picture. Init hides the object when the friend is null.
 * Otherwise it sets the name, stores the shader and mask choice, and starts GetImage through
 * StartTask. GetImage downloads the picture and applies it either through a new masked material or
 * as a plain texture. The choice fields must be set before the coroutine starts, because it reads
 * them only after the download finishes.
 */
using System.Collections;
using UnityEngine;

using UnityExtensions;

public class FBProfileHandler : MonoBehaviour
{
	public enum enumFBProfileShaderType
	{
		enumFBProfielShaderTypeNone=0,
		enumFBProfileShaderTypeNormal,
		enumFBProfileShaderTypeSoftClip
	}
	
	public enum enumFBProfileMaskType
	{
		enumFBProfileMaskTypeNone=0,
		enumFBProfileMaskTypeCircle,
		enumFBProfileMaskTypeRoundedSquare
	}
	
	[SerializeField]
	private UITexture display_picture;
	[SerializeField]
	private UILabel fb_name;
	
	private enumFBProfileShaderType _shaderType;
	private enumFBProfileMaskType _maskType;
	
	private void Awake()
	{
	}
	
	public void Init(FacebookFriend _friend, enumFBProfileShaderType shaderType, enumFBProfileMaskType maskType)
	{
		if(_friend == null)
		{
			this.gameObject.SetActive(false);
			fb_name.text = string.Empty;
		}
		else
		{
			_shaderType = shaderType;
			_maskType = maskType;
			
			fb_name.text = _friend.FbName;
			this.StartTask(GetImage(_friend.pictureURL));
		}
	}
	
	
	
	IEnumerator GetImage(string url)
	{
		var www = new WWW(url);

		yield return www;
		
		Shader shader;
		
		// Normal and SoftClip each select a masking shader; None leaves no shader.
		if(_shaderType == enumFBProfileShaderType.enumFBProfileShaderTypeNormal)
		{
			shader = Shader.Find("Unlit/Transparent Colored with Masking");
		}
		else if(_shaderType == enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip)
		{
			shader = Shader.Find("Unlit/Transparent Colored with Masking (SoftClip)");
		}
		else
		{
			shader = null;
		}
		
		string maskName = null;
		
		if(_maskType == enumFBProfileMaskType.enumFBProfileMaskTypeCircle)
		{
			maskName = "Textures/FBMask/fb_round_masking";
		}
		else if(_maskType == enumFBProfileMaskType.enumFBProfileMaskTypeRoundedSquare)
		{
			maskName = "Textures/FBMask/fb_square_masking";
		}
		
		
		// A material is built only when both a shader and a mask are chosen. SoftClip with mask
		// type None, for example, falls back to the plain texture.
		if(shader != null && maskName != null)
		{
			Material mat = new Material(shader);
			
			Texture maskTex = Resources.Load(maskName) as Texture;
			// The mask and the downloaded picture go into the shader's _Mask and _MainTex slots.
			mat.SetTexture("_Mask", maskTex);
			mat.SetTexture("_MainTex", www.texture);
			
			display_picture.material = mat;
		}
		else
		{
			display_picture.mainTexture = www.texture;
		}
		
		www.Dispose();
	}
}
