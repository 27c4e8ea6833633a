/*
 * Fills a Unity Dropdown at Start with the text entries of an ISetupStringIDUI component found on
 * a manager GameObject. It preselects the entry whose id matches the interface's current id for
 * the configured index. After that, each new selection is reported back to the same interface as
 * an id. The manager is the inspector reference, or a scene object found by name: the name is
 * taken from the assigned manager in the editor, else "Settings". className, when it resolves to a
 * type, picks the component of exactly that type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownEx : MonoBehaviour
{
    // 常駐GameObjectから取得
    [SerializeField, Tooltip("常駐GameObjectを優先する")]
    public bool prioritizeResidentObject = false;

    // ManagerObject(Settings)
    [SerializeField, Tooltip("コンポーネントを保持するGameObject")]
    public GameObject managerObject;

    // 検索に使用するname名
    [SerializeField, Tooltip("GameObject名(ManagerObjectから自動入力)")]
    string objectName;

    // index番目のISetupStringIDUIを使用
    [SerializeField, Tooltip("インタフェースに渡す引数")]
    public int index;

    // フルパスのクラス名、指定されていない場合には先頭に見つかったコンポーネントを使用する。
    [SerializeField, Tooltip("インタフェースを実装したクラス名(省略可能)")]
    public string className;

    ELUISTRINGID[] _data;

    private void OnValidate()
    {
        // Runs in the editor and copies the assigned manager's name so Start can find it by name
        // later; a name already entered is kept.
        if (string.IsNullOrEmpty(objectName) && managerObject != null)
        {
            objectName = managerObject.name;
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        if (string.IsNullOrEmpty(objectName))
        {
            objectName = "Settings";
        }

        // GameObject.Find returns null when no active object has that name, and then all setup
        // below is skipped and the dropdown keeps its existing options.
        if (prioritizeResidentObject || managerObject == null)
        {
            managerObject = GameObject.Find(objectName);
        }

        if (managerObject != null)
        {
            Dropdown dd = GetComponent<Dropdown>();
            ISetupStringIDUI picker = null;
            System.Type type = null;

            if (!string.IsNullOrEmpty(className))
            {
                // Type.GetType returns null for a name it cannot resolve, and then the first
                // ISetupStringIDUI component on the manager is used instead.
                type = System.Type.GetType(className);
            }

            if (type != null)
            {
                // GameObjectに関連付けられているISetupStringIDUIインタフェースを検索する。
                var components = managerObject.GetComponents(typeof(ISetupStringIDUI));
                foreach (var com in components)
                {
                    // Exact type comparison, so a subclass of the named type does not match; if
                    // nothing matches, picker stays null and the dropdown is left untouched.
                    if (type == com.GetType())
                    {
                        picker = com as ISetupStringIDUI;
                        break;
                    }
                }
            }
            else
            {
                // GameObjectに関連付けられているISetupStringIDUIインタフェースを検索する。
                picker = managerObject.GetComponent(typeof(ISetupStringIDUI)) as ISetupStringIDUI;
            }
            if (picker != null)
            {
                // インタフェースから現在のIDを取得する。
                uint id = picker.GetStringIDCurrent(index);

                // インタフェースからstringidリストを取得してドロップダウンにリストを設定する。
                _data = picker.GetStringIDList(index);
                List<string> options = new List<string>();

                // curIndex stays 0 when no entry carries the current id, so the first option is
                // shown; with duplicate ids the last match wins. Example: ids {5, 7, 9} with
                // current id 7 gives curIndex 1.
                int curIndex = 0, i = 0;
                foreach (var st in _data)
                {
                    options.Add(st.text);
                    if (st.id == id)
                        curIndex = i;
                    ++i;
                }
                dd.ClearOptions();
                dd.AddOptions(options);
                // Assigned before the listener is added, so this initial selection does not call
                // UpdateStringIDCurrent.
                dd.value = curIndex;

                // ドロップダウンのチェンジコールバックから、stringidのIDが選択されるたびにインタフェースにIDを通知する。
                dd.onValueChanged.AddListener(delegate (int v)
                {
                    // v is the option position, which matches the _data position because the
                    // options were added in the same order.
                    picker.UpdateStringIDCurrent(index, _data[v].id);
                });
            }
        }
    }
}
