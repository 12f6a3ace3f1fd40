/*
 * Controls an extra button beside the main menu. Start turns off its input and deactivates its
 * object. EnableButton links the button above the menu and plays a panel-then-jewel appear
 * sequence before letting the button take input.
 */
using System.Collections;
using UnityEngine;

public class EXButtonChecker : MonoBehaviour
{
    public PanelMenu mainMenu;
    public SingleButton exButton;
    public RagePixelSprite panel;
    public RagePixelSprite jewel;
    private void Start()
    {
        exButton.takeInput = false;
        if ((bool)Memory.Get("$ach_leadOn", false))
        {
            DisableButton();
        }
        else
        {
            DisableButton();
        }
    }

    private void EnableButton()
    {
        mainMenu.LinkMenu(exButton, InputFlag.UP);
        // Re-linking in onClearLinkages restores the up link whenever the menu's linkages are
        // cleared.
        mainMenu.onClearLinkages = () => { mainMenu.LinkMenu(exButton, InputFlag.UP); };
        exButton.LinkMenu(mainMenu, InputFlag.DOWN);
        StartCoroutine(Appear());
    }

    private void DisableButton()
    {
        exButton.gameObject.SetActive(false);
    }

    private IEnumerator Appear()
    {
        // The appear sequence waits until the main menu itself accepts input.
        while(!mainMenu.takeInput)
        {
            yield return new WaitForEndOfFrame();
        }
        panel.PlayNamedAnimation("appear");
        AudioManager.Instance.PlaySound("EXButtonAppear", 1);
        yield return new WaitForSeconds(1);
        jewel.PlayNamedAnimation("appear");
        while(jewel.isPlaying())
        {
            yield return new WaitForEndOfFrame();
        }
        // Input is only enabled once the jewel animation has finished.
        exButton.takeInput = true;
    }
}
