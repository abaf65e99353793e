using UnityEngine;
using UnityEngine.Serialization;

namespace Supplies
{
    /// <summary>
    /// The Extractive Base Component
    /// </summary>
    public class Extractive : MonoBehaviour, IExtractive
    {
        /// <summary>
        /// Creates a new Extractive and returns it
        /// </summary>
        /// <param name="go"></param>
        /// <param name="resourceType"></param>
        /// <param name="capacity"></param>
        /// <returns></returns>
        public static Extractive AddTo(GameObject go, EResourceType resourceType, int capacity)
        {
            // Adding the component may run its serialized defaults (capacity 30, Gold) before the
            // assignments below override them.
            Extractive extractive = go.AddComponent<Extractive>();
            extractive._resourceType = resourceType;
            extractive._capacity = capacity;

            return extractive;
        }

		[SerializeField]
        [FormerlySerializedAs("Capacity")]
        private int _capacity = 30;

        [SerializeField]
        [FormerlySerializedAs("ResourceType")]
        private EResourceType _resourceType = EResourceType.Gold;
		
		public int Capacity
        {
            get { return _capacity; }
        }

        public EResourceType ResourceType
        {
            get { return _resourceType; }
        }

        /// <summary>
        /// Called when the extractive has returned all its resources
        /// </summary>
        public event Extracted ExtractedDelegates;

        public void AddExtractedDelegate(Extracted extracted)
        {
            ExtractedDelegates += extracted;
        }

        /// <summary>
        /// Removing a delegate that was never added does nothing.
        /// </summary>
        public void RemoveExtractedDelegate(Extracted extracted)
        {
            if (ExtractedDelegates != null)
            { 
                ExtractedDelegates -= extracted;
            }
        }

        /// <summary>
        /// Sets the maximum resources this Extractive possesses
        /// </summary>
        /// <param name="newCapacity"></param>
        public void SetCapacity(int newCapacity)
        {
            _capacity = newCapacity;
        }

        /// <summary>
        /// Decreases the remaining resources of this Extractive
        /// </summary>
        /// <param name="decrement">The value to decrement the available resources by</param>
        public void Decrement(int decrement)
        {
            // There is no lower clamp, so the capacity can go negative.
            _capacity -= decrement;
            // Every decrement at or below zero notifies again, so receivers may be notified more
            // than once. SendMessage reaches Extracted methods on this GameObject before the event
            // subscribers run.
            if (_capacity <= 0)
            {
                SendMessage("Extracted", SendMessageOptions.DontRequireReceiver);

                if (ExtractedDelegates != null)
                {
                    ExtractedDelegates(this);
                }
            }
        }

        /// <summary>
        /// returns the ResourceType of this Extractive
        /// </summary>
        /// <returns>EResourceType</returns>
        public EResourceType GetResourceType()
        {
            return _resourceType;
        }
    }
}
