// Stand-in for the MapsExt add-on: listeners run when a map object's networked copy is spawned.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapsExt
{
    public static class MapsExtended
    {
        static readonly Dictionary<PhotonMapObject, List<Action<GameObject>>> listeners = new Dictionary<PhotonMapObject, List<Action<GameObject>>>();

        public static void AddPhotonInstantiateListener(PhotonMapObject mapObject, Action<GameObject> listener)
        {
            if (!listeners.TryGetValue(mapObject, out var list)) listeners[mapObject] = list = new List<Action<GameObject>>();
            list.Add(listener);
        }

        /// <summary>Runs the listeners of the map object on its spawned copy, as MapsExt does once Photon has spawned it.</summary>
        public static int OnPhotonInstantiate(PhotonMapObject mapObject, GameObject spawned)
        {
            if (!listeners.TryGetValue(mapObject, out var list)) return 0;
            listeners.Remove(mapObject);
            foreach (Action<GameObject> listener in list) listener(spawned);
            return list.Count;
        }
    }
}
