/*
 * Pins down rules from Assemblies.Common with independent xUnit facts: how NextPlayerRelation
 * steps a relation, how AddPath joins two path pieces, that Shuffle only reorders a list, and how
 * a ground's aspect ratio is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Xunit;

namespace Tests.Common
{
    public class CommonRulesTests
    {
        [Fact]
        public void NextPlayerRelationCyclesNeutralAllyEnemy()
        {
            Assert.Equal(Relation.Neutral, Relation.None.NextPlayerRelation());
            // Owned sits outside the Neutral, Ally, Enemy cycle but steps to Ally, so after one
            // step it joins the cycle.
            Assert.Equal(Relation.Ally, Relation.Owned.NextPlayerRelation());
            Assert.Equal(Relation.Ally, Relation.Neutral.NextPlayerRelation());
            Assert.Equal(Relation.Enemy, Relation.Ally.NextPlayerRelation());
            Assert.Equal(Relation.Neutral, Relation.Enemy.NextPlayerRelation());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((Relation)42).NextPlayerRelation());
        }

        [Fact]
        public void AddPathJoinsWithOneSlash()
        {
            Assert.Equal("a/b", "a/".AddPath("/b"));
            Assert.Equal("/data/Workshop/12/map.json", "/data/Workshop/12/".AddPath("/map.json"));
        }

        [Fact]
        public void ShuffleKeepsEveryItem()
        {
            var items = Enumerable.Range(0, 50).ToList();
            items.Shuffle();
            // Sorting back must give 0 to 49 again, so nothing is dropped or duplicated; the
            // shuffled order itself is not checked.
            Assert.Equal(Enumerable.Range(0, 50), items.OrderBy(i => i));

            var single = new List<string> { "only" };
            single.Shuffle();
            Assert.Equal(new[] { "only" }, single);
        }

        [Fact]
        public void AspectRatioWithZeroRowsIsOne()
        {
            // With no rows, columns over rows would divide by zero, so 1 is required; the second
            // line traces 80 / 40 = 2 through CustomMapData's GroundData.
            Assert.Equal(1f, new GroundData { Columns = 30, Rows = 0 }.AspectRatio);
            Assert.Equal(2f, new CustomMapData { GroundData = new GroundData { Columns = 80, Rows = 40 } }.AspectRatio);
        }
    }
}
