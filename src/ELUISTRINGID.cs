// 文字列ID（IDと表示テキストの組）
public class ELUISTRINGID
{
	/// <summary>
	/// Resolution entries pack width * 65536 + height here.
	/// </summary>
	public uint id;
	public string text;
}
