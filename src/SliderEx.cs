/*
 * Binds a Slider to a float setting. Start resolves the manager GameObject and picks its
 * ISetupFloatUI component. It then copies the stored value into the slider and sends each later
 * change back through UpdateFloatData with the same index.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderEx : MonoBehaviour
{
    [SerializeField]
    [Tooltip("常駐GameObjectを優先する")]
    public bool prioritizeResidentObject = false;

    [SerializeField]
	[Tooltip("コンポーネントを保持するGameObject")]
	public GameObject managerObject;

	[SerializeField]
	[Tooltip("GameObject名(ManagerObjectから自動入力)")]
	string objectName;

	[SerializeField]
	[Tooltip("インタフェースに渡す引数")]
	public int index;

	[SerializeField]
	[Tooltip("インタフェースを実装したクラス名(省略可能)")]
	public string className;

	void OnValidate()
	{
		if (string.IsNullOrEmpty(objectName) && managerObject != null)
		{
			objectName = managerObject.name;
		}
	}

	void Start()
    {
		if (string.IsNullOrEmpty(objectName))
		{
			objectName = "Settings";
		}

        // An empty objectName has already become "Settings"; the name search replaces an assigned
        // managerObject only when prioritizeResidentObject is set.
        if( this.prioritizeResidentObject
         || this.managerObject == null)
        {
            this.managerObject = GameObject.Find(this.objectName);
        }

		if (managerObject != null)
		{
			var slider = GetComponent<Slider>();
			ISetupFloatUI setting = null;

			System.Type type = null;
			if (!string.IsNullOrEmpty(className))
			{
				type = System.Type.GetType(className);
			}
			// An empty or unresolvable className takes the else branch and uses the first
			// implementer; a resolved type must equal the component's exact type, so subclasses
			// are skipped.
			if (type != null)
			{
				var list = managerObject.GetComponents(typeof(ISetupFloatUI));
				foreach (var component in list)
				{
					if (type == component.GetType())
					{
						setting = component as ISetupFloatUI;
						break;
					}
				}
			}
			else
			{
				setting = managerObject.GetComponent(typeof(ISetupFloatUI)) as ISetupFloatUI;
			}

			if (setting != null)
			{
				float data = setting.GetFloatData(index);
				// The value is set before the listener is added, so loading it does not write back
				// to the setting.
				slider.value = data;
				// valueChangedにメソッドを追加
				slider.onValueChanged.AddListener((float v) =>
				{
					setting.UpdateFloatData(index, v);
				});
			}
		}
	}
}
