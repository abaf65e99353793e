/*
 * Empty MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;

namespace Level
{
	public class SkirmishLevel : MonoBehaviour
	{
	}
}
