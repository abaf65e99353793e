/*
 * Shows one marker sprite per allowed turn beside the entity and hides the spent ones when
 * TurnsChanged is called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GS
{
    [RequireComponent(typeof(GSEntity))]
    public class GSTurnBar : MonoBehaviour
    {
        public GSEntity                Entity;
        public List<SpriteRenderer> Turns = new List<SpriteRenderer>();
        public Sprite sprite;
        
        public void Awake()
        { 
            Entity = GetComponent<GSEntity>();

            for (var i = 0; i < Entity.AllowedTurns; i++)
            {
                var obj = new GameObject();
                var sr  = obj.AddComponent<SpriteRenderer>();
                sr.sprite = sprite;
                
                sr.transform.SetParent(transform);
                // Markers sit at x 0.6, stacked 0.3 units apart; three allowed turns put them at y
                // 0, 0.3 and 0.6.
                sr.transform.localPosition = new Vector3(0.6f, i * 0.3f, 0f);
                Turns.Add(sr);
            }
        }

        public void TurnsChanged()
        {
            for (var i = 0; i < Entity.AllowedTurns; i++)
            {
                // Only the first Entity.Turns markers stay visible; with AllowedTurns 3 and Turns
                // 1, only marker 0 shows.
                Turns[i].enabled = i < Entity.Turns;
            }
        }
    }
}
