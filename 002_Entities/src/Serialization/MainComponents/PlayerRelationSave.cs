/*
 * Stores a relation between two players, keyed by their names, with the relation enum kept as an
 * int.
 */
using JetBrains.Annotations;
using Services;

namespace Serialization.MainComponents
{
    public class PlayerRelationSave : IStorable
    {
        [UsedImplicitly, Store] public int Relation;
        [UsedImplicitly, Store] public string NameA;
        [UsedImplicitly, Store] public string NameB;

        public PlayerRelationSave()
        {
        }

        public PlayerRelationSave(PlayerRelation playerRelation)
        {
            NameA = playerRelation.PlayerA.PlayerName;
            NameB = playerRelation.PlayerB.PlayerName;
            Relation = (int)playerRelation.Relation;
        }
    }
}
