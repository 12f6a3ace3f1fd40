/*
 * Declares one method that returns a node's printable string form.
 */
using UnityEngine;

public interface IScriptNode
{
    string PrintNode();
}
