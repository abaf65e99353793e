/*
 * Captures a corpse's position, facing, tint, keep-corpse flag and age, and later rebuilds an
 * equivalent corpse from those values. The constructor reads a live Corpse. OnAwakeRecreateCorpse
 * looks up the product by identifier, creates a new GameObject under the corpse pool and
 * initialises a fresh Corpse with the saved values.
 */
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using Services;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class CorpseSave : IStorable
    {
        [Store]
        [UsedImplicitly]
        public Vector2 Position;

        [Store]
        [UsedImplicitly]
        public string UnitProductIdentifier;

        [Store]
        [UsedImplicitly]
        public int Direction;

        [Store]
        [UsedImplicitly]
        public Color Color;

        [Store]
        [UsedImplicitly]
        public float InitTime;

        [Store]
        [UsedImplicitly]
        public bool LeaveCorpse;

        public CorpseSave()
        {
        }

        public CorpseSave(Corpse corpse)
        {
            Position = corpse.transform.position;
            UnitProductIdentifier = corpse.ProductId;
            Direction = (int)corpse.Direction;
            Color = corpse.Color;
            // Stores the corpse's age rather than its start time. A corpse started at 90 and saved
            // at 100 stores 10; restoring at game time 5 passes 5 - 10 = -5, so the corpse is
            // again 10 seconds old.
            InitTime = Time.time - corpse.InitTime;
            LeaveCorpse = corpse.LeaveCorpse;
        }

        /// <summary>
        /// currentCorpseCount is used only to give the new object a distinct name.
        /// </summary>
        public void OnAwakeRecreateCorpse(int currentCorpseCount)
        {
            var unitProduct = ZallaraGameAssetProvider.Default.GetUnitProductWithIdentifier(UnitProductIdentifier);
           
            // When the unit-product lookup yields nothing, the same identifier is tried as a hero
            // product.
            unitProduct = unitProduct ? unitProduct : ZallaraGameAssetProvider.Default.GetHeroProductWithIdentifier(UnitProductIdentifier);

            if (unitProduct == null)
            {
                Debug.LogErrorFormat("CorpseSave - unit product with ID '{0}' not found, will not restore this corpse.", UnitProductIdentifier);
                return;
            }

            var corspeGO =
                new GameObject
                {
                    name = "Corpse" + currentCorpseCount
                };
            corspeGO.transform.SetParent(CorpsePool.Default.transform);
            corspeGO.transform.position = Position;

            var corpse = Corpse.AddTo(corspeGO, ZallaraGameAssetProvider.Default.GetColorShiftMaterial());
            corpse.Init(unitProduct, (Direction)Direction, Color, LeaveCorpse, Time.time - InitTime);
        }
    }
}
