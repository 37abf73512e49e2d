// Stand-in for Photon PUN: offline-mode networking, where an RPC runs on the view's own GameObject.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer }

    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; } = true;
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; } = true;

        public static PhotonView GetPhotonView(int viewID) => Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == viewID);
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
        public bool IsMine { get; set; } = true;

        /// <summary>Runs the named method on the components of this view's GameObject, as offline mode does.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (Component c in gameObject.GetComponents<Component>())
            {
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null) m.Invoke(c, parameters);
            }
        }
    }
}
