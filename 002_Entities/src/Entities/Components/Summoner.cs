/*
 * Keeps the list of entities summoned by its owner and removes each one when its destroyed
 * delegate fires. A positive lifetime attaches a Temporary bar. When the owner dies, only summons
 * without that bar are killed.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Entities.Components.Bars;
using JetBrains.Annotations;
using UnityEngine;
using Component = UnityEngine.Component;

namespace Entities.Components
{
    public class Summoner : EntityComponent
    {
        [SerializeField]
        Sprite[] _sprites;
        [SerializeField]
        Sprite _backgroundSprite;

        readonly List<Entity> _summons = new List<Entity>(); 
        public List<Entity> Summons
        {
            get { return _summons; }
        }

        public static Summoner AddTo(Entity entity, Sprite[] sprites, Sprite backgroundSprite)
        {
            Summoner component = entity.gameObject.AddComponent<Summoner>();
            component._sprites = sprites;
            component._backgroundSprite = backgroundSprite;
            
            return component;
        }

        public IEnumerable<Entity> GetSummons(Configuration.Product.Product product)
        {
            // ToList copies the matches, so later removals from _summons do not change a returned
            // sequence.
            return _summons.Where(entity => entity.ID == product.ID).ToList();
        }

        public IEnumerable<Entity> GetSummons(List<Configuration.Product.Product> products)
        {
            return _summons.Where(entity => products.Any(p => p.ID == entity.ID)).ToList();
        } 

        public void AddSummon(Entity entity, int expirationTime)
        {
            // A zero or negative lifetime means no bar, so the summon is treated as permanent when
            // the owner dies.
            if (expirationTime > 0)
            {
                Bars.Temporary.AddTo(entity, expirationTime, _sprites, _backgroundSprite);
            }

            entity.DestroyedDelegates += SummonDestroyed;
            _summons.Add(entity);
        }

        public void DestroySummon(Entity entity)
        {
            // Kills through a large HP loss; removal from the list waits for the destroyed
            // delegate.
            entity.ChangeHp(-100000);
        }

        void SummonDestroyed(Entity entity)
        {
            _summons.Remove(entity);
        }

        [UsedImplicitly]
        public void Died()
        {
            //We need to kill all non-temporary summons
            List<Entity> notTemporarySummons = _summons.Where(s => s.GetComponent<Bars.Temporary>() == null).ToList();
            // The copy above lets SummonDestroyed remove entries from _summons while this loop
            // runs.
            foreach (Entity s in notTemporarySummons)
            {
                DestroySummon(s);
            }
        }
    }
}
