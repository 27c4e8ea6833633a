/*
 * Plain data: one choice object and the label it leads to.
 */
using UnityEngine;

// 選択肢（ボタンとジャンプ先ラベルの組）
public class ChoceData
{
	public GameObject _object;
	public string _jumpLabel;
}
