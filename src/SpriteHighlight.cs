/*
 * Outlines a sprite by placing four copies of it one unit left, right, below and above it and
 * slightly behind it, each drawn with a shared highlight material tinted to a color. Highlight
 * builds the copies from a stripped template clone and parents them to the sprite. Update keeps
 * their animation frame and flips in step with the sprite, and Clear destroys them. A standalone
 * instance highlights its parent on Start.
 */
using UnityEngine;

public class SpriteHighlight : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance and fetched from the container object the first time any instance
	/// starts.
	/// </summary>
	private static Material HIGHLIGHT_MATERIAL;
	public RagePixelSprite parent;
	private RagePixelSprite[] highlightSprites = new RagePixelSprite[0];
	/// <summary>
	/// A z of 0.01 puts each copy just behind the parent, so only the one-unit border around its
	/// edge shows.
	/// </summary>
	private Vector3[] offsets = new Vector3[]
	{
		new Vector3(-1.0f,0.0f,0.01f),
		new Vector3(1.0f,0.0f,0.01f),
		new Vector3(0.0f,-1.0f,0.01f),
		new Vector3(0.0f,1.0f,0.01f),
	};

	private bool initialized = false;
	public Color color;
	public bool standalone;

	private void Start()
	{
		if(HIGHLIGHT_MATERIAL == null)
		{
			HIGHLIGHT_MATERIAL = ContainerObject.singleton.HighlightMaterial;
		}

		// Copies made by Highlight carry names containing "__Highlight", so this check keeps them
		// from highlighting themselves.
		if(standalone && !parent.name.Contains("__Highlight"))
		{
			Highlight(parent,color);
		}
	}

	public void Highlight(RagePixelSprite sprite, Color _color, float zPosition = 0.0f)
	{
		initialized = true;
		parent = sprite;
		color = _color;
		
		// Earlier copies are destroyed first, so calling Highlight again replaces the outline
		// rather than adding to it.
		if (highlightSprites != null)
		{
			Clear();
		}

		highlightSprites = new RagePixelSprite[4];

		// A template clone is built once, stripped of its children, given its own mesh copy and
		// set not to animate; it is then cloned four times and destroyed at the end.
		GameObject instance = (GameObject)Instantiate(parent.gameObject, parent.transform.position, parent.transform.rotation);

		foreach (Transform child in instance.transform)
		{
			child.name = child.name + "__Highlight__CarriedChild";
			if (child.GetComponent<MeshFilter>() != null)
			{
				child.GetComponent<MeshFilter>().mesh = (Mesh)Instantiate(parent.GetComponent<MeshFilter>().mesh);
			}
			Destroy(child.gameObject);
		}

		instance.name = instance.name + "__Highlight__Parent";
		instance.GetComponent<MeshFilter>().mesh = (Mesh)Instantiate(parent.GetComponent<MeshFilter>().mesh);
		instance.GetComponent<RagePixelSprite>().playAnimation = false;
		
		for (int i = 0; i < 4; i++)
		{
			// The optional zPosition moves all four copies along z on top of their fixed offsets.
			highlightSprites[i] = ((GameObject)Instantiate(instance, parent.transform.position + offsets[i] + Vector3.forward * zPosition,parent.transform.rotation)).GetComponent<RagePixelSprite>();
			foreach(Transform child in highlightSprites[i].transform)
			{
				child.name = child.name + "__Highlight__CarriedChild";
				if(child.GetComponent<MeshFilter>() != null)
				{
					child.GetComponent<MeshFilter>().mesh = (Mesh)Instantiate(parent.GetComponent<MeshFilter>().mesh);
				}
				Destroy(child.gameObject);
			}
			highlightSprites[i].name = highlightSprites[i].name + "__Highlight";
			highlightSprites[i].GetComponent<MeshFilter>().mesh = (Mesh)Instantiate(parent.GetComponent<MeshFilter>().mesh);
			highlightSprites[i].transform.parent = parent.transform;
			highlightSprites[i].useCustomMaterial = true;
			// Reading .material after this assignment gives each copy its own material instance,
			// so setting the texture and color here does not touch the shared material.
			highlightSprites[i].GetComponent<Renderer>().material = HIGHLIGHT_MATERIAL;
			highlightSprites[i].GetComponent<Renderer>().material.mainTexture = parent.GetComponent<Renderer>().material.mainTexture;
			highlightSprites[i].GetComponent<Renderer>().material.color = color;

			// Destroy 'Pixel Mover' (This makes the image moving slightly, but it is too noisy for constantly applied to highlights)
			PixelMover pixelMover = highlightSprites[i].GetComponent<PixelMover>();
			if (pixelMover != null)
			{
				Object.Destroy(pixelMover);
			}

			// Destroy all SetTag configuration, if exists, from target highlight sprites
			// Otherwise, SetTag configuration will result in other non-related indication of menu traversal on other objects to focus unexpectedly, overriding default format.
			SetTag setTag = highlightSprites[i].gameObject.GetComponent<SetTag>();
			if (setTag != null)
			{
				DestroyImmediate(setTag);
			}
		}
		DestroyImmediate(instance);
	}

	public void SetTintColor(Color tintColor)
	{
		foreach(RagePixelSprite s in highlightSprites)
		{
			s.GetComponent<Renderer>().material.color = tintColor;
		}
	}


	public void Update()
	{
		if(parent != null)
		{
			// The copies do not animate themselves, so while the parent animates, its current row
			// and cell are copied into them each frame and their meshes are rebuilt.
			if (parent.isPlaying())
			{
				foreach(RagePixelSprite s in highlightSprites)
				{
					if(s != null)
					{
						s.selectRow(parent.GetCurrentRowIndex());
						s.selectCell(parent.GetCurrentCellIndex());
						s.refreshMesh();
					}
				}
			}

			if (highlightSprites != null)
			{
				foreach (RagePixelSprite s in highlightSprites)
				{
					if (s != null)
					{
						s.SetVerticalFlip(parent.flipVertical);
						s.SetHorizontalFlip(parent.flipHorizontal);
					}
				}
			}
		}
	}

	public void Clear()
	{
		if (initialized)
		{
			for (int i = 0; i < highlightSprites.Length; i++)
			{
				RagePixelSprite highlightSprite = highlightSprites[i];

				if (null != highlightSprite)
				{
					Destroy(highlightSprite.gameObject);
				}
			}

			// An empty array rather than null lets Update and SetTintColor iterate after clearing.
			highlightSprites = new RagePixelSprite[0];
		}
	}
}
