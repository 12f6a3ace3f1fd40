using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;

public class StartMenu : Menu
{
    public RagePixelSprite Title2064Main;
    public RagePixelSprite Title2064Secondary;
    public RagePixelSprite TitleMobileMain;
    public RagePixelSprite TitleMobileSecondary;

    private RagePixelSprite _title;
    private RagePixelSprite _titleSecondary;

    public GameObject FlashMesh;
    private Material _flashMaterial;

    public GameObject CopyMesh;
    private Material _copyMaterial;

    public RagePixelText PlayMain;
    public RagePixelText PlayMobile;
    private RagePixelText _play;

    public RagePixelText CopyrightMain;
    public RagePixelText CopyrightMobile;
    private RagePixelText _copyright;

    public RagePixelText VersionMain;
    private RagePixelText _version;

    public string MainLoadAnimation;
    public string SecondaryLoadAnimation;
    public string MobileLoadAnimation;
    private string _titleLoadAnim;

    public string TitleCycleAnim;
    public string TitleExitAnim;

    public string TitleMusic;

    public AudioClip openingSound;
    public AudioClip playSound;

    public float fallTime = 1f;

    public float introTime = 15f;

    private bool _gotInput;

    private IEnumerator _musicTimer;

    /// <summary>
    /// Only select and tap events are requested for this menu.
    /// </summary>
    protected override int InputFlags()
    {
        return (int)(InputFlag.SELECT | InputFlag.TAP);
    }

    /// <summary>
    /// Any accepted event ends the blink loop on its next 0.4 s tick; blocking input here keeps
    /// later presses out until the exit sequence unblocks it.
    /// </summary>
    public override void HandleInput(InputEvent inputEvent)
    {
        this._gotInput = true;
        InputManager.Blocked = true;
    }

    private void Start()
    {
        this._flashMaterial = this.FlashMesh.GetComponent<MeshRenderer>().material;
        if (null != this._flashMaterial)
        {
            this._flashMaterial.color = new Color(this._flashMaterial.color.r, this._flashMaterial.color.g, this._flashMaterial.color.b, 0f);
        }
        this._copyMaterial = this.CopyMesh.GetComponent<MeshRenderer>().material;
        if (null != this._flashMaterial)
        {
            this._copyMaterial.color = new Color(this._copyMaterial.color.r, this._copyMaterial.color.g, this._copyMaterial.color.b, 0f);
        }
        this._title = this.Title2064Main;
        this._titleSecondary = this.Title2064Secondary;
        this._titleLoadAnim = this.MainLoadAnimation;
        this._play = this.PlayMain;
        this._copyright = this.CopyrightMain;
        this._version = this.VersionMain;
        InputManager.Blocked = false;
        base.StartCoroutine(this.RunStartMenuTitle());
    }

    private IEnumerator RunStartMenuTitle()
    {
        if (null == _titleSecondary)
        {
            yield return new WaitForSeconds(1f);
            AudioManager.Instance.PlaySound(openingSound.name, 1, false, 0, 0, false, 0, 0, string.Empty, 0, -1, false);
            _title.gameObject.SetActive(true);
        }
        else
        {
            AudioManager.Instance.playMusic(TitleMusic, 1, 1, false, false, true, true, false);
            // Stored so that RunStartMenuBlink can stop it when the intro times out and the
            // cutscene plays.
            StartCoroutine(_musicTimer = StartMusicTimer());
            _titleSecondary.gameObject.SetActive(true);
            yield return new WaitForSeconds(5f);
            _title.gameObject.SetActive(true);
            _title.PlayNamedAnimation(_titleLoadAnim);
            _titleSecondary.PlayNamedAnimation(SecondaryLoadAnimation);
            AudioManager.Instance.PlaySound(openingSound.name, 1, false, 0, 0, false, 0, 0, string.Empty, 0, -1, false);
            yield return new WaitForSeconds(4.4f);
            FlashMesh.SetActive(true);
            // Alpha rises by 0.1 per frame, so the flash reaches full opacity in about ten frames,
            // holds for 0.8 s, then fades back the same way.
            while (_flashMaterial.color.a < 1)
            {
                _flashMaterial.color = new Color(_flashMaterial.color.r, _flashMaterial.color.g, _flashMaterial.color.b, _flashMaterial.color.a + 0.1f);
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.8f);
            while (_flashMaterial.color.a > 0)
            {
                _flashMaterial.color = new Color(_flashMaterial.color.r, _flashMaterial.color.g, _flashMaterial.color.b, _flashMaterial.color.a - 0.1f);
                yield return new WaitForEndOfFrame();
            }
            // Waits for both load animations to finish before the cycle animation is started in
            // RunStartMenuBlink.
            while (_title.isPlaying() || _titleSecondary.isPlaying())
            {
                yield return new WaitForEndOfFrame();
            }
            StartCoroutine(RunStartMenuBlink());
            _copyMaterial.color = new Color(0, 0, 0, 1);
            yield return new WaitForSeconds(1f);
            _copyright.gameObject.SetActive(true);
            _version.gameObject.SetActive(true);
            // Japanese localization appends "JP" to the version text, so a version string of 1.2
            // shows as 1.2JP.
            if (LanguageManager.Localization == LocalizationCode.JP)
            {
                _version.SetText(SceneManager.Instance.VersionString + "JP");
            }
            else
            {
                _version.SetText(SceneManager.Instance.VersionString);
            }
            while (_copyMaterial.color.a > 0)
            {
                _copyMaterial.color = new Color(0, 0, 0, _copyMaterial.color.a - 0.05f);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private IEnumerator StartMusicTimer()
    {
        // After 128 s the title music is replaced by the "TitleScreen" track; the timeout path in
        // RunStartMenuBlink stops this coroutine before it gets there.
        yield return new WaitForSeconds(128f);
        AudioManager.Instance.playMusic("TitleScreen", 1, 1, false, false, true, true, false);
    }

    private IEnumerator RunStartMenuBlink()
    {
        _title.PlayNamedAnimation(TitleCycleAnim);
        // The menu is pushed only once the title sequence has finished.
        MenuManager.PushMenu(this);
        if (null != _play)
        {
            _play.SetText(LanguageManager.Check(_play.Text));
            _play.gameObject.SetActive(true);
        }
        // Each pass toggles the play prompt and spends 0.4 s of introTime. With the default of 15
        // that is 38 passes, about 15.2 s, unless input arrives first. introTime itself is used up
        // and is not restored.
        while (!_gotInput && this.introTime > 0)
        {
            this.introTime -= 0.4f;
            if (null != _play)
            {
                _play.gameObject.SetActive(!_play.gameObject.activeSelf);
            }
            yield return new WaitForSeconds(0.4f);
        }
        // Releases the input block set in HandleInput.
        InputManager.Blocked = false;
        if (_gotInput && null != playSound)
        {
            AudioManager.Instance.PlaySound(playSound.name, 1, false, 0, 0, false, 0, 0, string.Empty, 0, -1, false);
        }
        _title.PlayNamedAnimation(TitleExitAnim);
        while (this._title.isPlaying())
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.5f);
        _title.gameObject.SetActive(false);
        if (null != _play)
        {
            _play.gameObject.SetActive(false);
        }
        // Input leads to the main menu. A timeout cancels the pending music switch and plays the
        // "opening" cutscene, which ends by calling FadeToStartScreen.
        if (this._gotInput)
        {
            SceneManager.Instance.LoadMainMenu(string.Empty, true, false, true);
        }
        else
        {
            StopCoroutine(_musicTimer);
            SceneManager.Instance.LaunchCutscene("opening", new System.Action(SceneManager.Instance.FadeToStartScreen));
        }
    }
}
