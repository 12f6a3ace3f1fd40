// Stand-in for the RagePixel plug-in's sprite renderer: keeps the sprite, frame, animation, flip, tint and size state; draws nothing.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class RagePixelSprite : MonoBehaviour
{
    public enum AnimationMode
    {
        PlayOnce,
        PlayOnceReverse,
        Loop,
        LoopReverse,
        PingPong
    }

    // How long a named animation runs, in game time, unless its mode loops (there are no frames to count here).
    public const float AnimationLength = 0.25f;

    public RagePixelSpriteSheet spriteSheet = new RagePixelSpriteSheet();
    public int currentRowIndex;
    public int currentCellIndex;
    public string currentAnimation = "";
    public bool playAnimation;
    public AnimationMode animationMode;
    public bool flipHorizontal;
    public bool flipVertical;
    public Color tintColor = Color.white;
    public int pixelSizeX = 16;
    public int pixelSizeY = 16;
    public bool useCustomMaterial;

    float animationEnd;

    void Awake()
    {
        refreshMesh();
    }

    void Update()
    {
        if (playAnimation && (animationMode == AnimationMode.PlayOnce || animationMode == AnimationMode.PlayOnceReverse) && Time.time >= animationEnd)
        {
            playAnimation = false;
        }
    }

    public void SetSprite(string name)
    {
        SetSprite(name, 0);
    }

    public void SetSprite(string name, int frameIndex)
    {
        currentRowIndex = spriteSheet.GetRowIndex(name);
        currentCellIndex = frameIndex;
        refreshMesh();
    }

    public RagePixelRow GetCurrentRow()
    {
        return currentRowIndex < spriteSheet.rows.Count ? spriteSheet.rows[currentRowIndex] : new RagePixelRow();
    }

    public int GetCurrentRowIndex()
    {
        return currentRowIndex;
    }

    public int GetCurrentCellIndex()
    {
        return currentCellIndex;
    }

    public void selectRow(int index)
    {
        currentRowIndex = index;
    }

    public void selectCell(int index)
    {
        currentCellIndex = index;
    }

    // Shows that frame and holds it.
    public void GoToFrame(int index)
    {
        playAnimation = false;
        currentCellIndex = index;
        refreshMesh();
    }

    public void PlayNamedAnimation(string name)
    {
        PlayNamedAnimation(name, true, 0f);
    }

    // The mode comes from the row's animation of that name; an animation the row does not list plays once.
    public void PlayNamedAnimation(string name, bool forceRestart, float delayFirstFrame)
    {
        if (!forceRestart && playAnimation && currentAnimation == name)
        {
            return;
        }
        RagePixelAnimation animation = GetCurrentRow().GetAnimationByName(name);
        animationMode = animation != null ? animation.mode : AnimationMode.PlayOnce;
        currentAnimation = name;
        playAnimation = true;
        animationEnd = Time.time + delayFirstFrame + AnimationLength;
    }

    public bool isPlaying()
    {
        return playAnimation;
    }

    public void StopAnimation()
    {
        playAnimation = false;
    }

    public void SetSize(int width, int height)
    {
        pixelSizeX = width;
        pixelSizeY = height;
        refreshMesh();
    }

    public void SetHorizontalFlip(bool value)
    {
        flipHorizontal = value;
        refreshMesh();
    }

    public void SetVerticalFlip(bool value)
    {
        flipVertical = value;
        refreshMesh();
    }

    public void SetTintColor(Color color)
    {
        tintColor = color;
        refreshMesh();
    }

    // The mesh is a placeholder; the renderer's bounds cover the sprite, from its bottom-left corner at the object's position.
    public void refreshMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter.mesh == null)
        {
            filter.mesh = new Mesh();
        }
        GetComponent<Renderer>().localBounds = new Bounds(new Vector3(pixelSizeX * 0.5f, pixelSizeY * 0.5f, 0f), new Vector3(pixelSizeX, pixelSizeY, 0f));
    }
}
