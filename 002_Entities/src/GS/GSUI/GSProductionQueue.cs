/*
 * Shows the squad being queued as a row of at most six clickable cells, built from a prefab in
 * Awake. Each cell is told its position, so a click on it removes the matching entry from the
 * panel's Products.
 */
using System.Collections.Generic;
using GS.GSUnits;
using UnityEngine;

namespace GS.GSUI
{
    public class GSProductionQueue : MonoBehaviour {
        private const int Limit = 6;
        [SerializeField] private GameObject _cellPrefab;
        
        private readonly List<GSProductionQueueCell> _cells = new List<GSProductionQueueCell>();
        
        protected void Awake() {
            _cells.Clear();
            for (var i = 0; i < Limit; i++) {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;
                go.transform.SetParent(transform);
                go.GetComponent<GSProductionQueueCell>().Index = i;
                _cells.Add(go.GetComponent<GSProductionQueueCell>());    
            }
        }
        
        public void Fill(List<GSUnitProduct> products) {
            for (var i = 0; i < Limit; i++) {
                // Every image is hidden first, and only cells that have a product are activated
                // and given a sprite. Cells past products.Count stay active but blank, and
                // products beyond six are not shown.
                _cells[i].ResetProduct();
                if (products.Count > i) {
                    _cells[i].gameObject.SetActive(true);
                    _cells[i].SetProduct(products[i]);
                }
            }
        }    
    }
}
