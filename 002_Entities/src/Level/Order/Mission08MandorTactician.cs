/*
 * Bot tactician whose Init is empty, so it adds no pending orders.
 */
using AI.Bot;
using AI.Bot.Tacticians;
using Entities;
using Entities.Buildings;
using Entities.Units;
using UnityEngine;

namespace Level.Order
{
	public class Mission08MandorTactician : Tactician
	{
		protected override void Init()
		{
		}
	}
}
