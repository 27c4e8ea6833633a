using UnityEngine;
using UnityEngine.UI;

public class MainLoop : MonoBehaviour
{
    [SerializeField][Tooltip("メインスクリプト名")]
    private string mainScript;
    [SerializeField][Tooltip("スクリプトをローカルファイルとして配置することを許可する")]
    private bool enableLocalFile;

    // Use this for initialization
    void Start()
    {
        // Expects a GameScriptManager on the same GameObject; GetComponent returns null otherwise
        // and the next line throws.
        GameScriptManager gameScriptManager = GetComponent<GameScriptManager>();
        gameScriptManager.StartMainScript(mainScript, enableLocalFile);
    }

    // Update is called once per frame
    void Update () {
		
	}
}
