/*
 * Asset describing a producible unit: how many turns it takes, the prefab to spawn and its icon.
 * It is created from the GS/Product/Unit asset menu.
 */
using Configuration;
using UnityEngine;

namespace GS.GSUnits
{
    [CreateAssetMenu(menuName = "GS/Product/Unit")]
    public class GSUnitProduct : ScriptableObject {
        public const string UnitCreatedNotification = "UnitProduct.UnitCreatedNotification";
        
        [SerializeField]
        public int Turns;
        [SerializeField] 
        public GameObject Prefab;

        public IconConfig IconConfig;

        public string Description => "Unit Description";
    }
}
