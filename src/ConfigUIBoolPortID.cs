/// <summary>
/// The index that a bool UI binder (ToggleEx) passes to ConfigrationManager.
/// </summary>
public enum ConfigUIBoolPortID
{
	VSync = 0,
	FullScreen,
}
