/*
 * Shows a Facebook friend's name and picture. Init hides the object for a null friend. Otherwise
 * it stores the shader and mask choice and starts GetImage, which waits for the picture download
 * and then applies it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class FBProfileHandler : MonoBehaviour
{
	[SerializeField]
	private UITexture display_picture;
	
	[SerializeField]
	private UILabel fb_name;
	
	public enum enumFBProfileShaderType{
		enumFBProfielShaderTypeNone,
		enumFBProfileShaderTypeNormal,
		enumFBProfileShaderTypeSoftClip,
	}
	
	public enum enumFBProfileMaskType{
		enumFBProfileMaskTypeNone,
		enumFBProfileMaskTypeCircle,
		enumFBProfileMaskTypeRoundedSquare,
	}
	
	enumFBProfileShaderType _shaderType;
	enumFBProfileMaskType _maskType;
	
	void Awake()
	{
	}

	public void Init(FacebookFriend _friend,enumFBProfileShaderType shaderType,enumFBProfileMaskType maskType)
	{
		if(_friend == null){
			gameObject.SetActive(false);
			fb_name.text = string.Empty;
			return;
		}
		
		_shaderType = shaderType;
		_maskType = maskType;
		
		fb_name.text = _friend.FbName;
		this.StartTask(GetImage(_friend.pictureURL));		
	}
	
	IEnumerator GetImage( string url )
	{
		WWW www = new WWW(url);
		yield return www;
		
		Shader shader = null;
		if( _shaderType == enumFBProfileShaderType.enumFBProfileShaderTypeNormal ){
			shader = Shader.Find("Unlit/Transparent Colored with Masking");
		}else if( _shaderType == enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip){
			shader = Shader.Find("Unlit/Transparent Colored with Masking (SoftClip)");
		}else{
			shader = null;
		}	
		
		string maskName = null;
		if( _maskType == enumFBProfileMaskType.enumFBProfileMaskTypeCircle ){
			maskName = "Textures/FBMask/fb_round_masking";
		}else if( _maskType == enumFBProfileMaskType.enumFBProfileMaskTypeRoundedSquare ){
			maskName = "Textures/FBMask/fb_square_masking";
		}
		
		// A masked material is built only when both a shader and a mask are chosen. For example,
		// the normal shader with no mask falls back to the plain texture.
		if(shader != null && maskName != null){
			
			// A new material is created on each load, and the mask texture is loaded from
			// Resources.
			Material mat = new Material( shader );
			Texture maskTex = Resources.Load(maskName) as Texture;
			
			mat.SetTexture("_Mask", maskTex);
			mat.SetTexture("_MainTex",www.texture);
			display_picture.material = mat;
			
		}else{
			display_picture.mainTexture = www.texture;
		}
		
		// The request is disposed only after its texture has been assigned.
		www.Dispose();
	}
}
