/*
 * On start, loads five localized setup dialog files in sequence. For each one, it parses the file,
 * marks variables set in its setup passage as ones Memory must not clear, and runs the passage
 * output through a temporary Typewriter. It then loads the Main scene and, two seconds later, sets
 * PlatformScriptLoaded; the object survives scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Loader that parses the setup dialog scripts and then loads the Main scene.
/// </summary>
public class PlatformScriptLoader : MonoBehaviour {
  
  // True once the setup scripts have been parsed and the Main scene was loaded.
  public static bool PlatformScriptLoaded;
  /// <summary>
  /// Set to true right away, before any file is loaded.
  /// </summary>
  public static bool PlatformSaveGamesLoaded;
  
  IEnumerator Start() {
    DontDestroyOnLoad(this.gameObject);
    PlatformScriptLoaded = false;
    PlatformSaveGamesLoaded = false;
    
    PlatformSaveGamesLoaded = true;

    // Load the setup scripts.
    yield return StartCoroutine(LoadAndParse("Setup/animations", "setup"));
    yield return StartCoroutine(LoadAndParse("Setup/sounds", "setup"));
    yield return StartCoroutine(LoadAndParse("Setup/speech", "setup"));
    yield return StartCoroutine(LoadAndParse("Setup/text", "setup"));
    yield return StartCoroutine(LoadAndParse("Setup/objects", "setup"));

    // The flag is set only after a further two-second wait following the scene load request.
    UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
    yield return new WaitForSeconds(2f);

    Debug.Log("--- PlatformScriptLoad Start Completed");
    PlatformScriptLoaded = true;
  }

  IEnumerator LoadAndParse(string dialogFileName, string setupNode = "setup") {
    // Prefixes the localized folder, so "Setup/sounds" becomes
    // "Dialogs/<LocalizationString>/Setup/sounds".
    dialogFileName = "Dialogs/" + LanguageManager.LocalizationString + "/" + dialogFileName;
    ResourceRequest taRequest = Resources.LoadAsync<TextAsset>(dialogFileName);
    // Polls once per end of frame until the asynchronous load finishes.
    while(!taRequest.isDone) {
      yield return new WaitForEndOfFrame();
    }
    
    TextAsset ta = taRequest.asset as TextAsset;
    // A missing asset, or a tale without the setup passage, ends the coroutine without logging
    // anything.
    if (null != ta) {
      Tale setupTale = Tale.ParseTaleFile(ta.text);
        if (setupTale.HasPassage(setupNode)) {
          TalePointer setupTalePointer = setupTale.CreatePointer(setupNode);
          Passage currentPassage = setupTalePointer.GetCurrentPassage();

          // Add variables in setup nodes to list of variables NOT to be cleared.
          List<IScriptNode> nodeChain = currentPassage.getNodeChain();
          foreach (IScriptNode n in nodeChain) {
              // Compares exact types, so subclasses of SetVariableScriptNode are not recorded.
              if (n.GetType() == typeof(SetVariableScriptNode)) {
                  Memory.DoNotClearTheseVariables.Add(((SetVariableScriptNode)n).Target);
              }
          }

          string toParse = currentPassage.RunLogic();
          Typewriter temp = gameObject.GetComponent<Typewriter>();
          if (null == temp) {
            temp = gameObject.AddComponent<Typewriter>();
          }
          temp.ParseBlock(toParse);
          // Removes the Typewriter once parsing is done, even one that was already on the object.
          Destroy(temp);
        }
    }
  }
}
