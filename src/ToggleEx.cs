/*
 * Binds a bool setting to a Toggle or, if there is none, to a Slider used as a 0/1 switch. Start
 * resolves the manager and its ISetupBoolUI component and loads the value; later changes are
 * written back by index. Slider changes are written 0.1 s later, and with delayON the write waits
 * for pointer release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToggleEx : MonoBehaviour, IPointerClickHandler, IEndDragHandler, IPointerDownHandler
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
	//ToggleのみSliderに対応している
	[SerializeField]
	[Tooltip("Sliderを使ったToggle処理のとき、ポインター解放時に判定する")]
	public bool delayON;

	private ISetupBoolUI _managerClass;
	private Slider _slider;
	/// <summary>
	/// _delayPointerDown marks a press in progress and is set only with delayON; _delayWaitFlag
	/// records that a change came during that press.
	/// </summary>
	private bool _delayPointerDown;
	private bool _delayWaitFlag;

	void OnValidate()
	{
		if( string.IsNullOrEmpty(objectName)
		 && managerObject != null )
		{
			objectName = managerObject.name;
		}
	}

	void Start()
    {
		//Initialize and Find GameObject
		if( string.IsNullOrEmpty(objectName) )
		{
			objectName = "Settings";
		}

		if( prioritizeResidentObject == true
		 || managerObject == null )
		{
			managerObject = GameObject.Find(objectName);
		}

		if( managerObject != null )
		{
			var toggle = GetComponent<Toggle>();
			// A Toggle takes precedence; the Slider path runs only when none is attached.
			if(toggle != null)
			{
				StartToggle(toggle);
				return;
			}
			//Toggleになければ
			var slider = GetComponent<Slider>();
			if(slider != null)
			{
				_slider = slider;
				StartSlider( slider);
			}
		}
	}

	ISetupBoolUI FindInterface()
	{
		//クラスタイプから動的にスクリプトを探してインタフェースを返す
		System.Type type = null;
		if( ! string.IsNullOrEmpty(className))
		{
			type = System.Type.GetType(className);
		}
		// Unlike the unnamed case, a resolved className with no exact-type match returns null and
		// leaves the control unbound.
		if(type != null)
		{
			//ManagerObjectに含まれるすべてのManagerを渡されたクラスで検索
			var list = managerObject.GetComponents(typeof(ISetupBoolUI));
			foreach (var component in list)
			{
				if( type == component.GetType())
				{
					return component as ISetupBoolUI;
				}
			}
		}
		else
		{
			return managerObject.GetComponent(typeof(ISetupBoolUI)) as ISetupBoolUI;
		}
		return null;
	}

	void StartToggle(Toggle s)
	{
		var setting = FindInterface();
		if (setting != null)
		{
			bool value = setting.GetBoolData(index);
			s.isOn = value;
			// Clearing delayON keeps the pointer handlers from ever deferring Toggle writes.
			delayON = false;
			s.onValueChanged.AddListener((bool b) =>
			{
				setting.UpdateBoolData(index, b);
			});
		}

	}

	void StartSlider(Slider s)
	{
		var setting = FindInterface();
		if (setting != null)
		{
			//設定が変更された時用に保持
			_managerClass = setting;
			//表示すデフォルト値を取得
			bool value = setting.GetBoolData(index);
			//0=false,1=trueになるようにする
			s.minValue = 0;
			s.maxValue = 1;
			//小数にない
			s.wholeNumbers = true;
			// Set before the listener is added, so loading does not schedule a write.
			s.value = value ? 1 : 0;
			
			// Each change schedules its own DelayChanged call, so a drag across both values can
			// queue more than one.
			s.onValueChanged.AddListener((float v) =>
			{
				//valueChangedはOnPointerClick、OnEndDragより前に発生する
				Invoke("DelayChanged", 0.1f);
			});
		}
	}

	void DelayChanged()
	{
		if(_delayPointerDown == true)
		{
			//アップデートで処理ミスらないように
			_delayWaitFlag = true;
		}
		else
		{
			// The 0.5 threshold turns the 0/1 slider value back into a bool.
			_managerClass.UpdateBoolData(index, _slider.value < 0.5f ? false : true );

		}
	}

	/// <summary>
	/// Runs on release: it writes only if a change was deferred during the press, then clears both
	/// flags, so a second call from OnEndDrag does nothing. If release comes within 0.1 s of the
	/// change, DelayChanged runs later with no press flagged and writes directly.
	/// </summary>
	void DelayUpdate()
	{
		if (_delayPointerDown == true)
		{
			if (_delayWaitFlag == true)
			{
				_managerClass.UpdateBoolData(index, _slider.value < 0.5f ? false : true);
			}
			_delayPointerDown = false;
			_delayWaitFlag = false;
		}
	}

	//ポインター解放時
	public void OnPointerClick(PointerEventData eventData)
	{
		if(delayON == true)
		{
			DelayUpdate();
		}
	}
	//ドラッグが終わった時、上記と重複
	public void OnEndDrag(PointerEventData eventData)
	{
		if( delayON == true)
		{
			DelayUpdate();
		}
	}
	//クリックされた時
	public void OnPointerDown(PointerEventData pointerEventData)
	{
		if (delayON == true)
		{
			_delayPointerDown = true;
		}
	}
}
