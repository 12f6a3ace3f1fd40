/*
 * On selection, passes the function name, target and optional message to Utils.InvokeToTarget,
 * choosing public or non-public instance members by publicFunction.
 */
using System.Reflection;
using UnityEngine;

public class MenuObject : MonoBehaviour {
    public GameObject target;
    public string function;
    public string message;
    public bool publicFunction;
	
	public void OnSelection() {
        Utils.InvokeToTarget(function, target, message == null ? null : new object[] { message }, BindingFlags.Instance | (publicFunction ? BindingFlags.Public : BindingFlags.NonPublic));
    }
}
