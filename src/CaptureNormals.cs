/*
 * After the camera renders, draws a full-screen quad with a shader that samples
 * _CameraNormalsTexture, putting the camera's normals over the rendered image. The material is
 * built once from the inline shader source and then reused. GL.LoadOrtho maps the quad's 0–1
 * corners to the viewport.
 */
using UnityEngine;

public class CaptureNormals : MonoBehaviour {
    
    Material mat;
    
    void OnPostRender() { 
        if (!mat) 
        {
            mat = new Material("Shader \"Hidden/SetAlpha\" {SubShader {    Pass {        ZTest Always Cull Off ZWrite Off        SetTexture [_CameraNormalsTexture] { combine texture }    }    }}");
        }

        GL.PushMatrix ();
        GL.LoadOrtho ();
         
        for (int i = 0; i < mat.passCount; ++i) {
            mat.SetPass (i);
             
            GL.Begin (GL.QUADS);             
            GL.TexCoord (new Vector3(0, 0, 0));
            GL.Vertex3 (0f, 0f, 0.1f);
 
            GL.TexCoord (new Vector3(1, 0, 0));
            GL.Vertex3 (1f, 0f, 0.1f);
 
            GL.TexCoord (new Vector3(1, 1, 0));
            GL.Vertex3 (1f, 1f, 0.1f);
 
            GL.TexCoord (new Vector3(0, 1, 0));
            GL.Vertex3 (0f, 1f, 0.1f);
 
            GL.End ();
        }
 
        GL.PopMatrix ();
    }
}
