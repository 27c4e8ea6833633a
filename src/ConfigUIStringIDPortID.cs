/// <summary>
/// The index that a string ID UI binder (DropdownEx) passes to ConfigrationManager.
/// </summary>
public enum ConfigUIStringIDPortID
{
	Resolution = 0,
}
