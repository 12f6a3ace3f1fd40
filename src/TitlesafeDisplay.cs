using UnityEngine;

[RequireComponent (typeof (Camera))]
[ExecuteInEditMode]
public class TitlesafeDisplay : MonoBehaviour 
{
	Texture2D _blank;
	public float Alpha;
	public float PercentVisible;
	void OnDestroy()
	{
		if( _blank ) {
			DestroyImmediate( _blank );
			_blank = null;
		}
	}
	
	void OnGUI()
	{
		// this chap should be cached, obviously
		if( !_blank ) {
			_blank = new Texture2D( 1, 1 );
			_blank.SetPixel( 0, 0, Color.white );
			_blank.Apply();
			_blank.hideFlags = HideFlags.HideAndDontSave;
		}
		
		// grab camera dimension and calc. the difference necessary
		var width = GetComponent<Camera>().pixelWidth;
		var height = GetComponent<Camera>().pixelHeight;
		var totalDiff = ( 1f - PercentVisible ) / 2f;
		var horizDiff = width * totalDiff;
		var vertDiff = height * totalDiff;
		
		// set the GUI to red with the configured alpha so the user can see what is going on behind the gui decorations
		GUI.color = new Color( 1f, 0f, 0f, Alpha );
		
		// draw the gui decorations
		GUI.DrawTexture( new Rect( 0, 0, width, vertDiff ), _blank );
		GUI.DrawTexture( new Rect( 0, height - vertDiff, width, vertDiff ), _blank );
		GUI.DrawTexture( new Rect( 0, vertDiff, horizDiff, height - vertDiff * 2 ), _blank );
		GUI.DrawTexture( new Rect( width - horizDiff, vertDiff, horizDiff, height - vertDiff * 2 ), _blank );
	}
}
