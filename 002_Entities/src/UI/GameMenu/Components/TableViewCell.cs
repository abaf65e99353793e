/*
 * Base class for table cells, used to group cells that can be reused.
 */
using UnityEngine;

namespace UI.GameMenu.Components
{
    public class TableViewCell : MonoBehaviour
    {
        public virtual string reuseIdentifier
        {
            // Defaults to the runtime subclass name, so each subclass gets its own identifier
            // unless it overrides this.
            get { return GetType().Name; }
        }
    }
}
