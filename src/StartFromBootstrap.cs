/*
 * Whenever editor scripts load, sets the bootstrap scene as the play-mode start scene so that
 * entering Play begins there, whichever scene is open.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;

[InitializeOnLoad]
public class StartFromBootstrap
{
    /// <summary>
    /// The InitializeOnLoad attribute runs this on each editor script reload.
    /// </summary>
    static StartFromBootstrap()
    {
        string bootstrapScenePath = "Assets/Infrastructure/Bootstrap.unity";
        SceneAsset bootstrapScene = AssetDatabase.LoadAssetAtPath<SceneAsset>(bootstrapScenePath);
        if (bootstrapScene != null)
        {
            EditorSceneManager.playModeStartScene = bootstrapScene;
        }
        else
        {
            // If the asset is missing, the play-mode start scene is left as it was.
            Debug.LogError("Could not find scene at " + bootstrapScenePath);
        }
    }
}
