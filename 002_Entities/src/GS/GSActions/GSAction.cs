/*
 * Base component for a GS action: subclasses override the selection, validation and perform hooks,
 * which by default accept every target and do nothing.
 */
using UnityEngine;

namespace GS.GSActions
{
   
    public class GSAction : MonoBehaviour
    {
        public Sprite Icon;
        protected GSEntity _entity;

        public void Start()
        {
            // The owning GSEntity is cached here, so it is null before Start runs.
            _entity = GetComponent<GSEntity>();
        }
        public virtual bool CanSelect()
        {
            return true;
        }

        public virtual void OnSelected()
        {
          
        }

        public virtual void OnCanceled()
        {
          
        }

        public virtual void OnPerform(GSMap.HexNode hexNode)
        {
        }

        public virtual bool Validate( GSMap.HexNode hexNode)
        {
           return true;
        }

        public virtual void Done()
        {
            
        }
    }
}
