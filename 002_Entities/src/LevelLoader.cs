/*
 * MonoBehaviour exposing five public load methods, all with empty bodies.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
	public void LoadMap()
	{
	}

	public void LoadPlayers()
	{
	}

	public void LoadCommand()
	{
	}

	public void LoadCamera()
	{
	}

	public void LoadUI()
	{
	}
}
