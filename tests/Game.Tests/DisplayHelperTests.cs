/*
 * Loads to the main menu, then adds CameraResize, EnforceAspectRatio, ClippingWidget and Popup
 * objects by hand. It checks what each one does to the camera, to a child sprite and to the menu
 * stack.
 */
using UnityEngine;
using Xunit;

// J23: the display helpers do what their code says once their object is loaded.
public class DisplayHelperTests
{
	[Fact]
	public void DisplayHelpersFitTheViewClipTheirChildrenAndPopUp()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		Camera camera = Camera.main;
		int width = Screen.width, height = Screen.height;
		try
		{
			Screen.width = 1024;
			Screen.height = 768;
			GameObject view = new GameObject("View");
			view.AddComponent<CameraResize>();
			view.AddComponent<EnforceAspectRatio>().MainCamera = camera;
			Engine.Step();
			// At 1024×768 the camera gets orthographic size 120 and a viewport 0.75 tall starting
			// at 0.125, which leaves equal 0.125 bands above and below.
			Assert.Equal(120f, camera.orthographicSize, 3);
			Assert.Equal(0.75f, camera.rect.height, 3);
			Assert.Equal(0.125f, camera.rect.y, 3);
		}
		finally
		{
			// The finally puts the screen size back so the rest of the run sees the original.
			Screen.width = width;
			Screen.height = height;
		}

		Shader clip = new Shader();
		ClippingWidget widget = new GameObject("Clip").AddComponent<ClippingWidget>();
		widget.clipShader = clip;
		RagePixelSprite inside = new GameObject("Inside").AddComponent<RagePixelSprite>();
		inside.transform.parent = widget.transform;
		Engine.Step();
		// One step lets the widget give its child sprite a custom material using the clip shader.
		Assert.True(inside.useCustomMaterial);
		Assert.Same(clip, inside.GetComponent<Renderer>().material.shader);

		Popup popup = new GameObject("Popup").AddComponent<Popup>();
		popup.destroyOnPop = true;
		MenuManager.PushMenu(popup);
		Player.Command("Return");
		// A press made right after the push leaves the popup as the active menu.
		Assert.Same(popup, MenuManager.ActiveMenu());
		Engine.Run(1f);
		Player.Command("Return");
		Assert.False(popup.gameObject.activeSelf);
		Assert.Equal("MainMenu", MenuManager.ActiveMenu().name);
		// destroyOnPop destroys the popup's object, and Unity's == reports a destroyed object as
		// null.
		Assert.True(popup.gameObject == null);
	}
}
