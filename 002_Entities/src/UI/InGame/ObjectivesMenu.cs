/*
 * Lets callers refresh the objectives table through this menu.
 */
namespace UI.InGame
{
using UnityEngine;

public class ObjectivesMenu : MonoBehaviour 
{
	[SerializeField] Tables.ObjectivesTable _objectivestTable;

	public void ReloadData()
	{
		_objectivestTable.ReloadData();
	}
}
}
