namespace AI.Behaviors.Spells.Micro
{
	// Reagent
	public class CorpseReagent
	{
	}
	
	// Reagent
	public class EntityReagent
	{
	}
	
	// Reagent
	public class EntityGroupReagent
	{
	}
}
