/*
 * Builds a pool of option cells from a prefab, parented under this object, and then shows one cell
 * for each product the selected building can make. Fill indexes the pool, so it needs Awake to
 * have run first.
 */
using System.Collections.Generic;
using GS.GSUnits;
using UnityEngine;

namespace GS.GSUI
{
    public class GSProductionOptions : MonoBehaviour {
        [SerializeField] private GameObject _cellPrefab;
        public int Limit = 12;

        public List<GSUnitProduct> Products = new List<GSUnitProduct>();
        
        private List<GSProductionOptionCell> _cells = new List<GSProductionOptionCell>();
        
        protected void Awake() {
            // The loop runs from 0 through Limit inclusive, so with Limit 12 there are 13 cells,
            // and Fill uses the same bound.
            for (var i = 0; i <= Limit; i++) {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;
                go.transform.SetParent(transform);
                _cells.Add(go.GetComponent<GSProductionOptionCell>());
            }
        }

        public void Fill(List<GSUnitProduct> products) {
            for (var i = 0; i <= Limit; i++) {
                // Products beyond the pool size are not shown, and the cells left without a
                // product are deactivated.
                if (products.Count > i) {
                    _cells[i].gameObject.SetActive(true);
                    _cells[i].SetProduct(products[i]);
                }
                else {
                    _cells[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
