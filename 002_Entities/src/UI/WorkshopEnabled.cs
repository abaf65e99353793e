/*
 * In Awake, shows or hides each listed object according to the build config's WorkshopEnabled
 * flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class WorkshopEnabled : MonoBehaviour {
        public List<GameObject> Elements = new List<GameObject>();
        public Configuration.BuildConfig BuildConfig;

        public void Awake()
        {
            foreach (var element in Elements)
            {
                element.SetActive(BuildConfig.WorkshopEnabled);
            }
        }
    }
}
