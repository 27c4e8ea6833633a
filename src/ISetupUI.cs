/// <summary>
/// Index-keyed get and update contracts through which the UI binders read a setting's starting
/// value and write changes back, one interface per value type.
/// </summary>
public interface ISetupBoolUI
{
	bool GetBoolData(int index);
	void UpdateBoolData(int index, bool data);
}

public interface ISetupIntUI
{
	int GetIntData(int index);
	void UpdateIntData(int index, int data);
}

public interface ISetupFloatUI
{
	float GetFloatData(int index);
	void UpdateFloatData(int index, float data);
}

public interface ISetupStringIDUI
{
	ELUISTRINGID[] GetStringIDList(int index);
	void UpdateStringIDList(int index, ELUISTRINGID[] data);
	uint GetStringIDCurrent(int index);
	void UpdateStringIDCurrent(int index, uint id);
}
