/// <summary>
/// GetVariable asks Memory.Get for vName with an empty-string default and casts the result to
/// string; SetVariable stores text.
/// </summary>
public class VariableMemory {
	public VariableMemory() {
	}
	
	public static string GetVariable(string vName) {
		return (string)Memory.Get(vName, string.Empty);
	}
	
	public static void SetVariable(string vName, string vVal) {
		Memory.Set(vName, vVal, false, false);
	}
}
