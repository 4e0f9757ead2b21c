/*
 * After this camera renders, draws a full-screen quad that writes only the alpha channel, setting
 * every pixel's alpha to the alpha field.
 */
using UnityEngine;

public class ForceAlphaChannel : MonoBehaviour
{
		#region Public Fields

		public float alpha = 1f;

		#endregion

		#region Methods

		private Material mat;
		private void Start()
		{
				mat = new Material(
"Shader \"Hidden/Clear Alpha\" {" + 
"    Properties { _Alpha(\"Alpha\", Float)=1.0 }" +
"     SubShader {" +
"        Pass {" +
"            ZTest Always Cull Off ZWrite Off" +
"            ColorMask A" +
"            SetTexture [_Dummy] {" +
"                constantColor(0,0,0,[_Alpha]) combine constant }" +
"        }" +
"    }" +
"}");
		}

		private void OnPostRender()
		{
				GL.PushMatrix();
				// LoadOrtho maps 0 to 1 onto the screen, so the unit quad below covers all of it.
				GL.LoadOrtho();

				mat.SetFloat("_Alpha", alpha);

				mat.SetPass(0);

				GL.Begin(GL.QUADS);
				GL.Vertex3(0, 0, 0.1f);
				GL.Vertex3(1, 0, 0.1f);
				GL.Vertex3(1, 1, 0.1f);
				GL.Vertex3(0, 1, 0.1f);
				GL.End();

				GL.PopMatrix();
		}

		#endregion
}
